/*
 * Reads enum types by reflection and by position. It lists values and names, counts them, and
 * converts between a zero-based position and a value or a name. Positions come from Values<E>, the
 * distinct values in Enum.GetValues order. Length, Label, GetEnum and both Idx overloads therefore
 * agree on one numbering, while GetValues keeps one entry per declared name.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    public class Enumeration
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static System.Array GetValues(Type enumerationType)
        {
            // The instance is the enum's default (zero) value; reading a static field ignores the
            // object passed in.
            object instance = Activator.CreateInstance(enumerationType);

            // The public static fields of an enum type are its members, one per declared name, so
            // an alias appears again here, unlike in Values<E>.
            System.Reflection.FieldInfo[] info = enumerationType.GetFields(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static);

            System.Array enumValues = System.Array.CreateInstance(enumerationType, info.Length);

            for (int i = 0; i < enumValues.Length; i++)
                enumValues.SetValue(info[i].GetValue(instance), i);

            return enumValues;
        }

        // an enum's values, each once: another name of a member (an alias) is not another value
        static Array Values<E>()
        {
            return (System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Cast<object>(Enum.GetValues(typeof(E))))));
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetEnumList<E>()
        {
            List<string> enumList = new List<string>();

            foreach (E s in Values<E>())
            {
                enumList.Add(s.ToString());
            }
            return (enumList);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static List<string> GetEnumList<E>(List<E> enumList)
        {
            List<string> enumStr = new List<string>();

            for (int i = 0; i < enumList.Count; i += 1)
            {
                // ToString gives each element's member name, or its number when the value has no
                // name.
                enumStr.Add(enumList[i].ToString());
            }
            return (enumStr);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static int Length<E>()
        {
            int ndx = 0;

            List<string> enumList2 = new List<string>();

            // Counts distinct values, so an alias does not add to the length.
            foreach (E s in Values<E>())
            {
                ndx += 1;
            }
            return (ndx);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static string Label<E>(int _idx)
        {
            // Returned when _idx is negative or not below Length<E>().
            string label = "?";
            int ndx = 0;

            List<string> enumList2 = new List<string>();

            foreach (E s in Values<E>())
            {
                if (_idx == ndx)
                {
                    return (s.ToString());
                }
                ndx += 1;
            }
            return (label);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static int GetEnum<E>(int _idx)
        {
            int idx = 0;

            Array eventStageDefInfo = Values<E>();
            try
            {
                // Reads the value at position _idx as int; an out-of-range position throws and
                // falls back to the value at position 0, e.g. _idx 7 on a three-value enum.
                idx = (int)eventStageDefInfo.GetValue(_idx);
            }
            catch
            {
                idx = (int)eventStageDefInfo.GetValue(0);
            }

            return (idx);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static int Idx<E>(E _e)
        {
            int ndx = 0;

            foreach (E s in Values<E>())
            {
                // Matches by name, not by value; when nothing matches the loop ends with ndx equal
                // to Length<E>(), e.g. 3 for a three-value enum.
                if (s.ToString().Equals(_e.ToString()))
                {
                    return (ndx);
                }
                ndx += 1;
            }
            return (ndx);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        public static int Idx<E>(string value)
        {
            int ndx = 0;

            foreach (E s in Values<E>())
            {
                // The comparison is ordinal and case-sensitive; a name that is not found returns
                // Length<E>().
                if (s.ToString().Equals(value))
                {
                    return (ndx);
                }
                ndx += 1;
            }
            return (ndx);
        }
    }
}
