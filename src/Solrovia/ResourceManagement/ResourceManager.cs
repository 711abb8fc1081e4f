namespace Solrovia.ResourceManagement
{
    /// <summary>
    /// Gives the library's display strings from the resource file Strings.resx.
    /// </summary>
    public static class ResourceManager
    {
        public static string GetString(string key)
        {
            return resources.GetString(key);
        }

        private static readonly System.Resources.ResourceManager resources =
            new System.Resources.ResourceManager("Solrovia.ResourceManagement.Strings", typeof(ResourceManager).Assembly);
    }
}
