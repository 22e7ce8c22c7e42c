using System.Collections.Generic;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Commons.Extensions
{
    public static class ExperimentExtensions
    {
        /// <summary>
        /// The 1-based numbers (1 to 8) of the channels that the experiment samples, ascending.
        /// </summary>
        public static byte[] GetSamplingChannels2(this Experiment experiment)
        {
            var channels = new List<byte>();
            for (int i = 0; i < experiment.SamplingChannels.Length; i++)
            {
                if (experiment.SamplingChannels[i])
                    channels.Add((byte)(i + 1));
            }
            return channels.ToArray();
        }
    }
}
