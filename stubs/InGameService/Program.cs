// Stand-in for InGameService.exe, the product's DirectX hook service, which is not rebuilt here. It
// serves the named pipe RalnemexInGameServicePipe in message mode, one client at a time, prints each
// message that it receives, and ends on "shutdown".
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace InGameService
{
    class Program
    {
        static void Main()
        {
            // The host starts this program elevated and may itself run un-elevated: the signed-in
            // user may write to the pipe.
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

            string message = null;
            while (message != "shutdown")
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream("RalnemexInGameServicePipe", PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.None, 0, 0, security))
                {
                    server.WaitForConnection();

                    MemoryStream received = new MemoryStream();
                    byte[] buffer = new byte[1024];
                    int count;
                    do
                    {
                        count = server.Read(buffer, 0, buffer.Length);
                        received.Write(buffer, 0, count);
                    }
                    while (count > 0 && !server.IsMessageComplete);

                    message = Encoding.UTF8.GetString(received.ToArray());
                    Console.WriteLine(message);
                }
            }
        }
    }
}
