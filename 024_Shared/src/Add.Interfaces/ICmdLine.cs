/*
 * Declares a command-line task service: CmdlineClass holds one stored task, and ICmdLine runs or
 * ends commands and adds, lists, name-checks, edits and deletes stored tasks.
 */
using System;
using Add.Interfaces;
using System.Xml.Serialization;


namespace Add.ServerCommandLine
{
  [Serializable]
  public struct CmdlineClass
  {
    public int id;
    public int clientId;
    public int enableStatus;
    public string name;
    public string cmdText;
    public string schedulerName;
  }

  public interface ICmdLine : IUniqueService
  {
    void ExecCmd(String commandText);
    void TerminateCmd(String processName);
    bool SubmitTaskIntoBase(String taskName, string cmdText, int Id, string schedulerName, int clientId, int enableStatus);
    CmdlineClass[] GetTaskFromBase();
    bool IsUniqueTaskName(String taskName);
    /// <summary>
    /// EditTask takes enableStatus as a byte, where CmdlineClass and SubmitTaskIntoBase carry it as
    /// int.
    /// </summary>
    void EditTask(string taskNameNew, string taskNameOld, string cmdText, byte enableStatus, int schedulerId, string schedulerName);
    void DeleteTask(String taskName);
  }
}
