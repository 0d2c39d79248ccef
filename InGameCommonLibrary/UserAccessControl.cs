using System;
using System.IO;
using System.Security.Principal;

namespace InGameCommonLibrary
{
  class UserAccessControl
  {
    internal static bool IsElevated
    {
      get { return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); }
    }

    // Runs file through Windows' Task Scheduler as the signed-in user at the limited run level, so
    // an elevated caller starts it un-elevated. exitCode is the scheduler's HRESULT, 0 on success.
    internal static bool TaskProcessAsUser(string file, string arguments, string workingDirectory, out int exitCode)
    {
      exitCode = 0;
      try
      {
        dynamic service = Activator.CreateInstance(Type.GetTypeFromProgID("Schedule.Service"));
        service.Connect();

        dynamic task = service.NewTask(0);
        task.Principal.RunLevel = 0;      // TASK_RUNLEVEL_LUA
        task.Principal.LogonType = 3;     // TASK_LOGON_INTERACTIVE_TOKEN
        task.Settings.DisallowStartIfOnBatteries = false;
        task.Settings.StopIfGoingOnBatteries = false;
        task.Settings.ExecutionTimeLimit = "PT0S";

        dynamic action = task.Actions.Create(0);  // TASK_ACTION_EXEC
        action.Path = file;
        action.Arguments = arguments ?? "";
        action.WorkingDirectory = workingDirectory;

        // TASK_CREATE_OR_UPDATE, so the same task is reused by every start.
        dynamic registered = service.GetFolder("\\").RegisterTaskDefinition("InGameHost " + Path.GetFileNameWithoutExtension(file), task, 6, null, null, 3, null);
        registered.Run(null);
        return true;
      }
      catch (Exception ex)
      {
        exitCode = ex.HResult;
        return false;
      }
    }
  }
}
