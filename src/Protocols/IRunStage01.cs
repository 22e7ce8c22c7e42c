using PellaRa.LineGene.Commons;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Communications.Protocols
{
    /// <summary>
    /// 运行阶段01通信协议
    /// </summary>
    public interface IRunStage01
    {
        /// <summary>
        /// 运行模式
        /// </summary>
        RunMode RunMode { get; }

        /// <summary>
        /// 反应步骤集合
        /// </summary>
        RunStepCollection Steps { get; }

        /// <summary>
        /// 循环数
        /// </summary>
        int CycleCount { get; }

        /// <summary>
        /// 当前阶段
        /// </summary>
        byte StageIndex { get; }

    }


};
