/*
 * Status pairs a name with a State, which holds an integer level and a module's own value of type
 * T. The ErrLevelDef constructor casts the enum, so UNDEF, COMM_OK and COMM_NG are stored as 0, 1
 * and 2.
 */
namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // a named status: an error level with the module's own status value
    public class Status<T>
    {
        public enum ErrLevelDef { UNDEF, COMM_OK, COMM_NG }

        public class State
        {
            public int Level;
            public T ModuleStatus;

            public State(int level, T value)
            {
                Level = level;
                ModuleStatus = value;
            }

            public State(ErrLevelDef level, T value) : this((int)level, value)
            {
            }
        }

        public string Name;
        public State state { get; set; }

        public Status(string name, State s)
        {
            Name = name;
            state = s;
        }
    }
}
