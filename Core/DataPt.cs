namespace Core
{
    // one labelled value of a device, as shown on a device's screen
    public class DataPt
    {
        public string Label;
        public string Value;

        /// <summary>
        /// Both strings are kept as given; Value is the text shown, not a number.
        /// </summary>
        public DataPt(string label, string value)
        {
            Label = label;
            Value = value;
        }
    }

    // the default schedule types of a zone (SchedDefault's third index)
    public enum ZnInitSchDef { Living = 0, Sleeping = 1, DHW = 2 }
}
