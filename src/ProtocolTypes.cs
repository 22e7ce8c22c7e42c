namespace PellaRa.LineGene.Communications
{
    /// <summary>
    /// 协议类型
    /// </summary>
    public enum ProtocolTypes
    {
        /// <summary>
        /// 连接状态回复 
        /// 长度 2+6
        /// </summary>
        Connect = (byte)'g', //'0x67',
        /// <summary>
        /// 从机返回运行时间
        /// </summary>
        ReceivedRuntime = (byte)'t', //0x74,
        /// <summary>
        /// 从机返回荧光数据
        /// </summary>
        ReceivedFluorescence = (byte)'l', // 0x6c,
        /// <summary>
        /// 从机返回错误报警
        /// </summary>
        ReceivedFalt = (byte)'o', // 0x6f,
        /// <summary>
        /// 从机返回坐标原点状态
        /// </summary>
        ReceivedOrigin = (byte)'v', // 0x76,
        /// <summary>
        /// 从机返回干烧状态或运行结束
        /// </summary>
        ReceivedDryOrRunEnd = (byte)'d', // 0x64,
        /// <summary>
        /// 从机返回剩余时间
        /// </summary>
        SendLight = (byte)'i', // 0x69,
        /// <summary>
        /// 发送运行步骤
        /// </summary>
        SendRunStage = (byte)'f', // 0x66,
        /// <summary>
        /// 停止运行
        /// </summary>
        StopRun = (byte)'s', // 0x73,
        /// <summary>
        /// 开始运行
        /// </summary>
        StartRun = (byte)'r', // 0x72,
        /// <summary>
        /// 设置报警
        /// </summary>
        SetAlarmMode = (byte)'k', //0x6b,
        /// <summary>
        /// 设置仪器号
        /// </summary>
        SetSerialNo = (byte)'A', // 0x41
        /// <summary>
        /// 读取仪器号
        /// </summary>
        ReadSerialNo = (byte)'n', // 0x6e,
        /// <summary>
        /// 调节X
        /// </summary>
        AdjustXAxis = (byte)'u', // 0x75,
        /// <summary>
        /// 设置盖盖温度/菌液体积
        /// </summary>
        SetCoverTempOrTubeVolume = (byte)'w', //0x77,
        /// <summary>
        /// 加减cycle
        /// </summary>
        PlusAndMinusCycle = (byte)'z', // 0x7a,
        /// <summary>
        /// 发送剩余时间
        /// </summary>
        SendRemainingTime = (byte)'e', // 0x65,
        /// <summary>
        /// 跳过当前运行步骤
        /// </summary>
        SkipCurrentRunStage = (byte)'j', // 0x6a,
        /// <summary>
        /// 读取运行时间
        /// </summary>
        ReadRunTime = (byte)'p', // 0x70,
        /// <summary>
        /// 清空运行时间
        /// </summary>
        ClearRunTime = (byte)'h', // 0x68,
        /// <summary>
        /// 发送基线
        /// </summary>
        SendBaseline = (byte)'m', // 0x6d,
        /// <summary>
        /// 设置PMT
        /// </summary>
        SetPMTInfo = (byte)'x', // 0x78,
        /// <summary>
        /// 读取PMT
        /// </summary>
        ReadPMTInfo = (byte)'y', // 0x79,
        /// <summary>
        /// 调节Y
        /// </summary>
        AdjustYAxis = (byte)'q', // 0x71,
        /// <summary>
        /// Each code is the ASCII value of its character, so 'b' sends as 0x62; the trailing hex
        /// notes must match the character if either is edited.
        /// </summary>
        SetChannelGain = (byte)'b', // 0x62,
        /// <summary>
        /// 硬件更新
        /// </summary>
        HardUpdateL = (byte)'L', // 0x4c,
        /// <summary>
        /// Like HardUpdateL, this is one of three firmware update codes, one for each character
        /// 'L', 'J', 'I', paired with SendExperimnetL/J/I ('1', '2', '3') which carry the 24, 16
        /// and 8 channel run steps.
        /// </summary>
        HardUpdateJ = (byte)'J', // 0x4a,
        /// <summary>
        /// Codes are case sensitive: uppercase 'I' is this update command while lowercase 'i' is
        /// SendLight, so no value may be folded to one case.
        /// </summary>
        HardUpdateI = (byte)'I', // 0x49,
        /// <summary>
        /// 打开锁盖
        /// </summary>
        OpenCover = (byte)'M', // 0x4d,
        /// <summary>
        /// Every member must keep a distinct byte, since replies are matched by value alone; a
        /// reused character would make two commands indistinguishable.
        /// </summary>
        SetProportion = (byte)'P', // 0x50,
        /// <summary>
        /// 获取retiga参数
        /// </summary>
        ReadPRTInfo = (byte)'Q', // 0x51,
        /// <summary>
        /// 设置电流
        /// </summary>
        SetCurrent = (byte)'E', //0x45,
        /// <summary>
        /// 读取电流
        /// </summary>
        ReadCurrent = (byte)'F', // 0x46,
        /// <summary>
        /// 读取内置注射台
        /// </summary>
        ReadInnerStation = (byte)'N', // 0x4e,
        /// <summary>
        /// 设置内置注射台
        /// </summary>
        SetInnerStation = (byte)'K', // 0x4b,
        /// <summary>
        /// 设置是否使用加热盖
        /// </summary>
        SetControlHotLid = (byte)'O', // 0x4f,
        /// <summary>
        /// 读取是否使用加热盖
        /// </summary>
        ReadControlHotLid = (byte)'R', // 0x52

        /// <summary>
        /// 24通道保存实验步骤
        /// </summary>
        SendExperimnetL = (byte)'1', // 0x31,
        /// <summary>
        /// 16通道保存实验步骤
        /// </summary>
        SendExperimnetJ = (byte)'2', // 0x32,
        /// <summary>
        /// 八通道保存实验步骤
        /// </summary>
        SendExperimnetI = (byte)'3', // 0x33
        /// <summary>
        /// 16通道协议
        /// </summary>
        LoginProtocol = (byte)'4', // 0x34
    }


};
