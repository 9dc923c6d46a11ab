using System;
using System.Collections.Generic;
using System.Linq;

namespace Elysium.K2.Util
{
    /// <summary>
    /// Parses command tokens against CommandArgDefinitions. Prepare throws ArgumentException for an
    /// unknown option, a missing value, a repeated single option or a missing required option.
    /// </summary>
    public class CommandArgManager
    {
        private readonly string[] tokens;
        private readonly CommandArgDefinition[] definitions;
        private readonly Dictionary<string, List<string[]>> values = new Dictionary<string, List<string[]>>();

        public CommandArgManager(string[] tokens, CommandArgDefinition[] definitions)
        {
            this.tokens = tokens ?? new string[] { };
            this.definitions = definitions;
        }

        public void Prepare()
        {
            values.Clear();
            for (int i = 0; i < tokens.Length; i += 1 + Definition(tokens[i]).NumberOfValues)
            {
                CommandArgDefinition def = Definition(tokens[i]);
                if (def == null)
                {
                    throw new ArgumentException(string.Format("unknown option: {0}", tokens[i]));
                }
                if (i + def.NumberOfValues >= tokens.Length)
                {
                    throw new ArgumentException(string.Format("option {0} takes {1} value(s)", def.Key, def.NumberOfValues));
                }
                if (values.ContainsKey(def.Key) && !def.Multiple)
                {
                    throw new ArgumentException(string.Format("option {0} is given twice", def.Key));
                }
                if (!values.ContainsKey(def.Key))
                {
                    values.Add(def.Key, new List<string[]>());
                }
                values[def.Key].Add(tokens.Skip(i + 1).Take(def.NumberOfValues).ToArray());
            }
            foreach (var def in definitions.Where(d => d.Required && !values.ContainsKey(d.Key)))
            {
                throw new ArgumentException(string.Format("option {0} is required", def.Key));
            }
        }

        private CommandArgDefinition Definition(string key)
        {
            return definitions.FirstOrDefault(d => d.Key == key);
        }

        /// <summary>
        /// The first value of the option, else the definition's default, else null.
        /// </summary>
        public string this[string key]
        {
            get
            {
                if (values.ContainsKey(key))
                {
                    return values[key][0].FirstOrDefault();
                }
                return Definition(key)?.DefaultValue;
            }
        }

        public bool Given(string key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// Throws FormatException when the value is not a number.
        /// </summary>
        public int GetInt(string key)
        {
            return int.Parse(this[key]);
        }

        /// <summary>
        /// True for the on value, false for the off value; anything else is an ArgumentException.
        /// </summary>
        public bool GetFlg(string key, string on, string off)
        {
            string value = this[key];
            if (value == on) return true;
            if (value == off) return false;
            throw new ArgumentException(string.Format("option {0} must be {1} or {2}: {3}", key, on, off, value));
        }

        public int GetFlgValue(string key, string on, string off)
        {
            return GetFlg(key, on, off) ? 1 : 0;
        }

        /// <summary>
        /// The first value of every occurrence of a repeatable option.
        /// </summary>
        public string[] GetOptions(string key)
        {
            return GetMultivalueOptions(key).Select(v => v[0]).ToArray();
        }

        /// <summary>
        /// One array of values per occurrence; empty when the option is not given.
        /// </summary>
        public string[][] GetMultivalueOptions(string key)
        {
            return values.ContainsKey(key) ? values[key].ToArray() : new string[][] { };
        }
    }
}
