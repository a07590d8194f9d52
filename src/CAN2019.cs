namespace CPMUtility
{
    /// <summary>
    /// Tab page for a 10-channel analog input module: CAN2017's page with CAN2018's range list
    /// and channels 0..9, channels 8 and 9 coming in TPDO4 (0x1803, 0x480 + node).
    /// </summary>
    internal class CAN2019 : CAN2017
    {
        /// <summary>
        /// The same list and chart scales as CAN2018; J type is shown first.
        /// </summary>
        static readonly Ranges CAN2018Ranges = new Ranges
        {
            Text = new[]
            {
                "00h:-15 to + 15mV", "01h:-50 to + 50mV", "02h:-100 to+ 100mV", "03h:-500 to +500mV",
                "04h:-1 to +1V", "05h:-2.5 to +2.5V", "06h:-20 to +20mA", "0Eh: J Type(℃)(default)",
                "0Fh: K Type(℃)", "10h: T Type(℃)", "11h: E Type(℃)", "12h: R Type(℃)",
                "13h: S Type(℃)", "14h: B Type(℃)", "15h: N Type(℃)", "16h: C Type(℃)"
            },
            Code = new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16 },
            Max = new float[] { 15, 50, 100, 500, 1, 2.5f, 20, 500, 1200, 1372, 1000, 1765, 1765, 1820, 1300, 2320 },
            Min = new float[] { -15, -50, -100, -500, -1, -2.5f, -20, -500, -210, -270, -270, -50, -50, 0, -270, 0 },
            Unit = new[] { " mV", " mV", " mV", " mV", " V", " V", " mA", " ℃", " ℃", " ℃", " ℃", " ℃", " ℃", " ℃", " ℃", " ℃" },
            Default = 7
        };

        public CAN2019(CPMUtility main_form) : base(main_form, CAN2018Ranges, 10)
        {
        }
    }
}
