/*
 * Deletes the files that the repository lists as pending delete actions, then clears the
 * repository entry for each file that was actually removed. DeleteFiles reads the paths and hands
 * them to DeleteFilesAction. Only paths that come back in its DeletedFilePaths get their actions
 * removed, so entries for missing or undeletable files stay in the pool.
 */
using Melretro.CoreServices.Helpers.Interfaces;

namespace Melretro.CoreServices.Helpers
{
    public class ActionsPoolProcessor
    {
        private readonly IRepository _repository;
        private readonly TracerX.Logger _logger;
        public ActionsPoolProcessor(IRepository repository, TracerX.Logger logger)
        {
            _repository = repository;
            _logger = logger;
        }
        public void DeleteFiles()
        {
            var filesForDeleteFromActionPool = _repository.GetDeleteFilePathsFromActionsPool();
            var deleteFilesAction = new DeleteFilesAction(filesForDeleteFromActionPool, _logger);
            deleteFilesAction.Run();

            foreach (var deletedFilePath in deleteFilesAction.DeletedFilePaths)
            {
                try
                {
                    _repository.RemoveDeleteFileActions(deletedFilePath);
                    _logger.InfoFormat("ActionsPoolProcessor successfully removed {0} action for file {1}",
                        "DELETE_FILE", deletedFilePath);
                }
                catch (System.Exception ex)
                {
                    // A failure to remove one action is logged and skipped, so the remaining
                    // deleted paths are still processed.
                    _logger.WarnFormat("ActionsPoolProcessor. Fail to delete action {0} for file {1} with Exception: {2}", "DELETE_FILE", deletedFilePath, ex.Message);                    
                    _logger.Debug(ex);
                }
            }
        }
    }
}
