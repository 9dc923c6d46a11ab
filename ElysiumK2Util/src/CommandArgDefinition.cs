/*
 * Describes one command argument: its key, whether it is required, a default value, how many
 * values it takes and whether it may repeat; every shorter constructor chains into the full one.
 */
namespace Elysium.K2.Util
{
    public class CommandArgDefinition
    {
        #region Accessors
        public string Key { get; set; }
        public bool Required { get; set; }
        public string DefaultValue { get; set; }
        public int NumberOfValues { get; set; }
        public bool Multiple { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Chains through the two-argument overload, giving one value, no default, not required and
        /// not repeatable.
        /// </summary>
        public CommandArgDefinition(string key) : this(key, false)
        {
        }
        public CommandArgDefinition(string key, bool required) : this(key,required,1,null,false)
        {
        }
        public CommandArgDefinition(string key, string defValue) : this(key,false,1,defValue,false)
        {
        }

        /// <summary>
        /// Calls passing only a key plus a bool or a string bind to the shorter overloads, because
        /// C# prefers candidates without omitted optional parameters.
        /// </summary>
        public CommandArgDefinition(string key, bool required = false, int numberOfValues = 1, string defValue = null, bool multiple = false)
        {
            Key = key;
            Required = required;
            NumberOfValues = numberOfValues;
            DefaultValue = defValue;
            Multiple = multiple;
        }
        #endregion
    }
}
