/*
 * Plate layouts told apart only by well count; the private constructor means plates come from the
 * four static instances.
 */
namespace PellaRa.LineGene.Models
{
    public class PlateType
    {
        public static readonly PlateType Pt96 = new PlateType(96);
        public static readonly PlateType Pt48 = new PlateType(48);
        public static readonly PlateType Pt16 = new PlateType(16);
        public static readonly PlateType Pt01 = new PlateType(1);

        public int WellCount { get; private set; }

        private PlateType(int wellCount)
        {
            WellCount = wellCount;
        }

        /// <summary>
        /// Compares well counts only; a null argument gives false.
        /// </summary>
        public bool AreEqual(PlateType other)
        {
            return other != null && other.WellCount == WellCount;
        }
    }
}
