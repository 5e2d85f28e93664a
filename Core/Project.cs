namespace Core
{
    // the project the controller's documents belong to
    public static class Project
    {
        public class DatDef
        {
            public string Reference = "";
        }

        /// <summary>
        /// Single shared instance; Reference holds an empty string until it is assigned.
        /// </summary>
        public static DatDef Dat = new DatDef();
    }
}
