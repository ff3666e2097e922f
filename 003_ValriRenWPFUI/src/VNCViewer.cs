/*
 * Unpacks a VNC viewer program embedded in this assembly into a temp folder and launches it
 * against a host and port. StartVNC runs _ExtractVNC first and only starts the process when
 * extraction reports success. ErrorMessage then holds the launch exception's text, an empty string
 * after a clean launch, or the default failure text when extraction fails.
 */
using System;
using ValriRen.WCF.Utilities;
using VideoClipBuilder.Common;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace ValriRen.WPF.UI
{
	public class VNCViewer
	{
		private string _error_message;

		public string ErrorMessage
		{
			get { return _error_message; }
			set { _error_message = value; }
		}
        
		public bool StartVNC(string ipaddress, int port)
		{
			bool ret = false;
			string path;
			string message = "Error creating VNC Viewer instance.";

			ret = _ExtractVNC(out path);

			if (ret)
			{
				ret = _StartVNC(path, ipaddress, port, out message);
			}

			// ErrorMessage is overwritten on each call, so it reflects only the latest attempt.
			ErrorMessage = message;

			return ret;
		}

		private bool _StartVNC(string path, string ipaddress, int port, out string message)
		{
			bool ret = false;
			message = string.Empty;
			
			try
			{
				Process proc = new Process();
				proc.StartInfo.FileName = path;
				// The viewer gets one argument of the form host::port; for example, port 5900
				// makes the argument end with ::5900.
				proc.StartInfo.Arguments = ipaddress + "::" + port.ToString();

				ret = proc.Start();
			}
			catch (Exception ex)
			{
				message = ex.Message;
			}

			return ret;
		}

		private bool _ExtractVNC(out string path_to_exe)
		{
			path_to_exe = string.Empty;
			bool ret = false;
			string[] names;
			Assembly assembly;

			assembly = Assembly.GetExecutingAssembly();
			names = assembly.GetManifestResourceNames();
			foreach (string name in names)
			{
				// The match is a case-insensitive substring test on the full manifest resource
				// name, and that name also becomes the file name on disk.
				if (name.ToLower().Contains("vncviewer.exe") || name.ToLower().Contains("vnchooks.dll"))
				{
					// Write it out to a file so we can call it.
					string filename = string.Empty;
					string tempdir = Path.Combine(Path.GetTempPath(), "SGVNCtemp");
					try
					{
						Directory.CreateDirectory(tempdir);
						ret = true;
					}
					catch (Exception) { }
					FileInfo file = null;
					if (ret)
					{
						filename = Path.Combine(tempdir, name);
						file = new FileInfo(filename);
						if (file.Exists)
						{
							try
							{
								// An older copy is deleted first, so OpenWrite starts from an
								// empty file.
								file.Delete();
								ret = true;
							}
							catch (Exception) { }
						}
						else ret = true;
					}

					if (ret)
					{
						try
						{
							ret = false;
							using (FileStream outfile = file.OpenWrite())
							using (Stream embedded_stream = assembly.GetManifestResourceStream(name))
							{
								byte[] buffer = new byte[4096];
								int read;
								// Copies the resource in 4096-byte chunks until Read returns 0 at
								// the end of the stream.
								while ((read = embedded_stream.Read(buffer, 0, 4096)) > 0)
								{
									outfile.Write(buffer, 0, read);
								}

								outfile.Close();
								embedded_stream.Close();

								ret = true;

								// Only the .exe resource sets the launch path; the DLL is only
								// written beside it.
								if (Path.GetExtension(filename).ToLower() == ".exe")
									path_to_exe = filename;
							}
						}
						catch (Exception) { }
					}
				}
			}

			// ret reflects only the last matching resource handled; with no matching resource it
			// stays false.
			return ret;
		}
	}
}
