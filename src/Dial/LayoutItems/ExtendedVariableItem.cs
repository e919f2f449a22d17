/*
 * Holds a variable name, property name and value, and prints them as one name.property=value line.
 */
namespace DisplayController.Dial.LayoutItems
{
    public class ExtendedVariableItem
    {
        public string VariableName { get; set; }
        public string PropertyName { get; set; }
        public string Value { get; set; }

        public ExtendedVariableItem(string variableName, string propertyName, string value)
        {
            VariableName = variableName;
            PropertyName = propertyName;
            Value = value;
        }

        /// <summary>
        /// For ("gain", "text", "3") this returns "gain.text=3".
        /// </summary>
        public override string ToString()
        {
            return $"{VariableName}.{PropertyName}={Value}";
        }
    }
}
