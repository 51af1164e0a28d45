/*
 * Accepts a name and code only when the code equals, ignoring case, the serial SerialMaker derives
 * from the name, and saves the pair only then.
 */
using System;

namespace tubetilla
{
    class Registration
    {
        public static bool Check()
        {
            // Unset settings read as empty, so an unregistered install fails here before any
            // hashing.
            if (String.IsNullOrEmpty(Config.name))
            {
                return false;
            }
            if (String.IsNullOrEmpty(Config.code))
            {
                return false;
            }

            if (!Verify(Config.name, Config.code))
            {
                return false;
            }

            return true;
        }

        public static bool Register(String name, String code)
        {
            // A failing pair saves nothing, so an earlier registration stays.
            if (Verify(name, code))
            {
                Config.name = name;
                Config.code = code;
                return true;
            }
            return false;
        }


        private static bool Verify(String name, String code)
        {
            if (code.ToLower() == SerialMaker.Get(name).ToLower())
            {
                return true;
            }
            return false;
        }
    }
}
