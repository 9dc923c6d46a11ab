/*
 * Describes one batch option: its key, whether it is required, its default, how many values it
 * takes and whether it may repeat. Every shorter constructor chains to the full one, which
 * defaults to optional, one value, no default and not repeatable.
 */
namespace Elysium.K2.Batch
{
    public class BatchOptionDefinition
    {
        public string Key { set; get; }

        public bool Required { set; get; }

        public string DefaultValue { set; get; }

        public int NumberOfValues { set; get; }

        public bool Multiple { set; get; }

        public BatchOptionDefinition(string key) : this(key, false)
        {
        }

        public BatchOptionDefinition(string key, bool required) : this(key, required, 1, null, false)
        {
        }

        /// <summary>
        /// A defaulted option is never required and takes exactly one value.
        /// </summary>
        public BatchOptionDefinition(string key, string defValue) : this(key, false, 1, defValue, false)
        {
        }

        public BatchOptionDefinition(string key, bool required = false, int numberOfValues = 1, string defValue = null, bool multiple = false)
        {
            Key = key;
            Required = required;
            NumberOfValues = numberOfValues;
            DefaultValue = defValue;
            Multiple = multiple;
        }
    }
}
