/*
 * Plain records for instrument settings: current and inner station values per channel, PMT serial
 * numbers with sensitivities, and sets of four proportions. Each collection type derives from List
 * and adds no members.
 */
using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    public class CurrentInfo
    {
        public int Channel { get; set; }
        public int CurrentValue { get; set; }
    }

    public class CurrentCollection : List<CurrentInfo>
    {
    }

    public class InnerStationInfo
    {
        public int Channel { get; set; }
        public int CurrentValue { get; set; }
    }

    public class InnerStationCollection : List<InnerStationInfo>
    {
    }

    public class PMTInfo
    {
        public string SerialNo { get; set; }
        public double Sensitivity { get; set; }
    }

    public class PMTInfoCollection : List<PMTInfo>
    {
    }

    /// <summary>
    /// With no parameterless constructor, all four values must be given when a set is built; they
    /// stay settable afterwards.
    /// </summary>
    public class ProportionSet
    {
        public ProportionSet(double p1, double p2, double p3, double p4)
        {
            P1 = p1;
            P2 = p2;
            P3 = p3;
            P4 = p4;
        }

        public double P1 { get; set; }
        public double P2 { get; set; }
        public double P3 { get; set; }
        public double P4 { get; set; }
    }

    public class ProportionCollection : List<ProportionSet>
    {
    }
}
