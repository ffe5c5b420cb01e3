/*
 * Deletes a given set of file paths and records which ones were actually removed. Run skips paths
 * that do not exist and logs and skips files whose deletion throws. The rest are added to
 * DeletedFilePaths, which callers read after Run to see what succeeded.
 */
using System.Collections.Generic;
using System.IO;

namespace Melretro.CoreServices.Helpers
{
    public class DeleteFilesAction
    {
        private IEnumerable<string> _filePaths;
        private List<string> _deletedFilePaths;
        private readonly TracerX.Logger _logger;

        public DeleteFilesAction(IEnumerable<string> filePaths, TracerX.Logger logger)
        {
            _deletedFilePaths = new List<string>();
            _filePaths = filePaths;
            _logger = logger;
        }

        public IEnumerable<string> DeletedFilePaths
        {
            get
            {
                return _deletedFilePaths;
            }
        }

        public void Run()
        {
            foreach (var filePath in _filePaths)
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                        // The path is added only after File.Delete returns, so every path listed
                        // here is one that this run removed.
                        _deletedFilePaths.Add(filePath);
                    }
                    catch (System.Exception ex)
                    {
                        _logger.WarnFormat("DeleteFilesAction. Fail to delete file. Exception: {0}", ex.Message);
                        _logger.Debug(ex);
                    }                    
                }
            }
        }

    }
}
