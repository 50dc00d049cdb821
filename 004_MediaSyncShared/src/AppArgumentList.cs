/*
 * Parses the arguments once into a case-insensitive dictionary of text values, and getValue
 * converts them to the requested type on each read.
 */
using System;
using System.Collections.Generic;

namespace MediaSync.Shared
{
    /// <summary>
    /// The program's arguments: "/Name" flags and "/Name=value" pairs, names case-insensitive.
    /// </summary>
    public class AppArgumentList
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AppArgumentList(string[] args)
        {
            if (args == null)
                return;

            foreach (string arg in args)
            {
                // Skips null entries, entries not starting with '/', and a bare "/".
                if (arg == null || !arg.StartsWith("/") || arg.Length < 2)
                    continue;

                int separator = arg.IndexOf('=');
                // "/Debug" stores "true". A pair splits at the first '=', so "/DeviceLabel=A=B"
                // stores "A=B". A later duplicate overwrites an earlier one.
                if (separator < 0)
                    m_values[arg.Substring(1)] = "true";
                else
                    m_values[arg.Substring(1, separator - 1)] = arg.Substring(separator + 1);
            }
        }

        public T getValue<T>(string name, T defaultValue)
        {
            string value;
            if (!m_values.TryGetValue(name, out value))
                return defaultValue;
            return convert<T>(value);
        }

        public T getValue<T>(AppArgument argument)
        {
            string value;
            if (!m_values.TryGetValue(argument.Name, out value))
                value = argument.DefaultValue;
            return convert<T>(value);
        }

        public void setValue<T>(string name, T value)
        {
            m_values[name] = value == null ? "" : value.ToString();
        }

        // An empty text gives the type's empty value ("" for strings, false for flags).
        private static T convert<T>(string value)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)(value ?? "");
            if (String.IsNullOrEmpty(value))
                return default(T);
            // Convert.ChangeType throws FormatException for text it cannot parse, such as "yes"
            // for bool.
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
