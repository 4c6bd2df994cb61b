namespace MELVOLIN.Welraren.Properties
{
    /// <summary>
    /// The range an account's limits must lie in: the meter's measuring range, in each unit.
    /// </summary>
    internal sealed class Settings
    {
        private static readonly Settings _default = new Settings();

        public static Settings Default
        {
            get { return _default; }
        }

        public double MinValueMg { get { return 20d; } }
        public double MaxValueMg { get { return 600d; } }
        public double MinValueMmol { get { return 1.1d; } }
        public double MaxValueMmol { get { return 33.3d; } }
    }
}
