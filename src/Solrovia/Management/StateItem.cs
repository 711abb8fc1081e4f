namespace Solrovia.Management
{
    /// <summary>
    /// Formatting shared by the state items' text rendering.
    /// </summary>
    public static class StateItem
    {
        public static string GetPadding(int level)
        {
            return new string(' ', level * 2);
        }

        public static string NameAndValue(string name, object value)
        {
            return name + ": " + value;
        }
    }
}
