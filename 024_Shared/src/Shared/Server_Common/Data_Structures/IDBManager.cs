namespace Add.Interfaces
{
    /// <summary>
    /// BackupDatabase has two overloads, one taking DBBackupOptions and one taking a stored
    /// BackupTask. CreateBackupTask returns the id that GetBackupTask and DeleteTask take.
    /// </summary>
    public interface IDBManager : IUniqueService
    {
        /// <summary>
        /// Performs configurations database backup
        /// </summary>
        /// <param name="backupOptions">Backup configurations</param>
        void BackupDatabase(DBBackupOptions backupOptions);
        /// <summary>
        /// Creates backup copy of DB  
        /// </summary>
        /// <param name="backupTask">Backup task</param>
        void BackupDatabase(BackupTask backupTask);

        /// <summary>
        /// Restores database
        /// </summary>
        /// <param name="databaseName">Database name</param>
        /// <param name="backupMediaPath">Backup genuine version path</param>
        void RestoreDatabase(string databaseName, string backupMediaPath);


        //Backup Tasks//

        /// <summary>
        /// Create new backup task
        /// </summary>
        /// <param name="newTask">New tasks data</param>
        /// <returns>new tasks ID</returns>
        int CreateBackupTask(BackupTask newTask);

        /// <summary>
        /// Get backup task by its ID
        /// </summary>
        /// <param name="taskID">Backup task ID</param>
        /// <returns>Backup task</returns>
        BackupTask GetBackupTask(int taskID);

        /// <summary>
        /// Returns backup task array
        /// </summary>
        /// <returns>Returns backup task array</returns>
        BackupTask[] GetBackupTasks();

        /// <summary>
        /// Edit considered task
        /// </summary>
        /// <param name="task">Edited task</param>
        void UpdateBackupTask(BackupTask task);

        /// <summary>
        /// Deletes considered task
        /// </summary>
        /// <param name="taskID">Tasks ID, that needs to be deleted </param>
        void DeleteTask(int taskID);

        /// <summary>
        /// Gets all available databases, that starts from "ADD"
        /// </summary>
        /// <returns>Returns database name array</returns>
        string[] GetAvailDatabases();
    }
}
