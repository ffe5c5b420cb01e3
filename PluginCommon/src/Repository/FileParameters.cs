namespace PluginCommon.Filters
{
    /// <summary>
    /// A file path sent to a stored procedure as @FilePath (through SqlParametersBuilder).
    /// </summary>
    public class FilePathParameter<T>
    {
        public FilePathParameter(T filePath)
        {
            FilePath = filePath;
        }

        public T FilePath { get; set; }
    }

    /// <summary>
    /// A product's jar file path sent to a stored procedure as @JarFile (through SqlParametersBuilder).
    /// </summary>
    public class JarFileParameter<T>
    {
        public JarFileParameter(T jarFile)
        {
            JarFile = jarFile;
        }

        public T JarFile { get; set; }
    }
}
