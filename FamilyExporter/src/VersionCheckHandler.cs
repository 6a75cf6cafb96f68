/*
 * Checks a downloaded XML list of builds for a plug-in version newer than the running assembly.
 * When the user agrees, it downloads that build's installer, confirms that Windows trusts its
 * Authenticode signature, and launches it. CheckVersion drives the flow: it skips everything
 * unless a flag file exists or the caller forces the check, then calls DownloadVersionCheckXML to
 * refresh the local copy under baseDir, reads it, compares versions and shows VersionCheckForm.
 * Its integer result tells the caller what to do next: 0 continue, 1 stop Revit, 2 continue
 * without the update, -1 installer not obtained.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.UI;
using Toolkit.Properties;
using Application = Autodesk.Revit.ApplicationServices.Application;
using MessageBox = System.Windows.MessageBox;

namespace FamilyExporter
{
    public class VersionCheckHandler
    {

        private static string s_versionFileURL = "https://shared-files.example/RevitPlugInDefaultFiles/PlugInVersionsTracking.xml";
        public const string VersionFileName = "VersionsTracking.xml";
        public static string baseDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Belmevo");
        public const string VersionCheckFlagFile = "VersionCheckFlag.dat";
        /// <summary>
        /// Overwrites the local copy at baseDir/VersionFileName. On any download exception it
        /// writes the message to debug output and returns false, so CheckVersion then skips loading
        /// the XML.
        /// </summary>
        public static bool DownloadVersionCheckXML()
        {
            string versionChackFileLocation = Path.Combine(baseDir, VersionFileName);

            using (WebClient webClient = new WebClient())
            {
                try
                {
                    webClient.DownloadFile(s_versionFileURL, versionChackFileLocation);
                    return true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("Downloading version check file: failed.");
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// checkandShowAlways forces the check even without the flag file and also reports an
        /// up-to-date result; automatic calls stay silent in that case.
        /// </summary>
        public static int CheckVersion(bool checkandShowAlways = false)
        {
            string cacheFileLocation = Path.Combine(baseDir, VersionCheckFlagFile);

            // The flag file acts as an opt-in: when it is absent, an automatic check returns 0
            // before any network access.
            if (!File.Exists(cacheFileLocation) && !checkandShowAlways)
            {
                return 0; // Continue
            }

            string versionCheckFileLocation = Path.Combine(baseDir, VersionFileName);
            string newVersion = "Unknown";
            string installerLink = "";
            string latestreleaseNote = "";
            // When the download fails, newVersion stays "Unknown", which fails Version.TryParse
            // below, so the method returns 0 without any message even on a forced check.
            if (DownloadVersionCheckXML())
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(versionCheckFileLocation);

                    // Get the latest build number
                    XmlNode latestBuildNumberNode = doc.SelectSingleNode("/Builds/LatestBuildNumber");
                    // If LatestBuildNumber is missing, newVersion keeps "Unknown", which later
                    // fails to parse and ends the method with 0.
                    if (latestBuildNumberNode != null)
                        newVersion = latestBuildNumberNode.InnerText.ToString();
                    // Clean up the versionNumber
                    newVersion = newVersion.Replace("\n", "").Replace("\r", "").Replace(" ", "");
                    // Find the Installer_URL for the latest version
                    foreach (XmlNode buildNode in doc.SelectNodes("/Builds/Build"))
                    {
                        // Only the first Build whose VersionNumber equals the cleaned latest
                        // number supplies the installer link and release note. A Build lacking
                        // VersionNumber or Installer_URL throws here, leaving newVersion set but
                        // installerLink possibly still empty.
                        if (buildNode.SelectSingleNode("VersionNumber").InnerText == newVersion)
                        {
                            installerLink = buildNode.SelectSingleNode("Installer_URL").InnerText;
                            latestreleaseNote = buildNode.SelectSingleNode("ReleaseNote")?.InnerText;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors in the XML are only shown; control still falls through to the version
                    // comparison with whatever values were read before the failure.
                    MessageBox.Show(ex.Message);
                }
            }

            // The comparison is against the running assembly's version, not a value taken from the
            // file.
            Version currentVersion = System.Reflection.Assembly.GetAssembly(typeof(VersionCheckHandler)).GetName().Version;
            Version labelVersion;
            if (!Version.TryParse(newVersion, out labelVersion))
            {
                return 0; // Continue
            }
            int whichIsHigher = labelVersion.CompareTo(currentVersion);

            if (whichIsHigher <= 0)
            {
                if (checkandShowAlways) MessageBox.Show("Your version is up to date. Latest version is: " + newVersion);
                return 0;
            }
            else
            {
                string msg = "The latest version is " + newVersion + Environment.NewLine +
                             "The current version is " + currentVersion.ToString() + "." + Environment.NewLine + Environment.NewLine +
                             "Please choose the option.";
                var unsupportedWindow = new VersionCheckForm(msg, latestreleaseNote);

                // Yes downloads and runs the installer, No deletes the flag file, and any other
                // result returns 0.
                System.Windows.Forms.DialogResult res = unsupportedWindow.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.Yes)
                {
                    if (!string.IsNullOrEmpty(installerLink))
                    {
                        // Determine the download path
                        string installerFileName = $"Belmevo Revit Plug-in for 2016-2024 Setup_{newVersion}.exe";
                        // The file goes under the user's Internet cache folder with the version in
                        // its name, so each version gets its own file name.
                        string installerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), installerFileName);

                        using (WebClient webClient = new WebClient())
                        {
                            try
                            {
                                webClient.DownloadFile(installerLink, installerPath);
                                // The installer runs only when Windows trusts its Authenticode signature.
                                if (!IsSignatureTrusted(installerPath))
                                {
                                    // An untrusted download is removed before returning, so it is
                                    // never started.
                                    File.Delete(installerPath);
                                    return -1; // Downloading error
                                }
                                // Execute the installer
                                string fileToExecute = installerPath;
                                using (System.Diagnostics.Process process = new System.Diagnostics.Process())
                                {
                                    process.StartInfo.FileName = fileToExecute;
                                    // Shell execution lets Windows start the .exe as a separate
                                    // process; the Process object is disposed without waiting for
                                    // it to finish.
                                    process.StartInfo.UseShellExecute = true;
                                    process.Start();
                                }
                                string installSucessfulMsg = $"The latest version of the Belmevo plug-in is being installed ({newVersion} \n " +
                                    "\n As a part of this process you will need to close revit, for the installer to finish.\r\n" +
                                    "If closing Revit now does not suit you, then wait with finishing the installation process until you have closed Revit.)";
                                MessageBox.Show(installSucessfulMsg, "VersionsCheck");
                                // 1 tells the caller that the installer is running and Revit
                                // should be closed.
                                return 1; // Stop Revit
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("Downloading version check file: failed.");
                                System.Diagnostics.Debug.WriteLine(ex.Message);
                                // Covers a failed download, a failed delete and a failed start
                                // alike.
                                return -1; // Downloading error
                            }
                        }
                    }
                    // Reached when the matching build had no Installer_URL text, or when no build
                    // matched the latest number.
                    return -1; // No installer to download
                }
                else if (res == System.Windows.Forms.DialogResult.No)
                {
                    if (File.Exists(cacheFileLocation))
                    {
                        // Removing the flag turns off later automatic checks, since CheckVersion
                        // then returns 0 at once unless forced.
                        File.Delete(cacheFileLocation);
                    }

                    return 2; // Continue without showing the update
                }

                return 0; // Continue
            }
        }

        public VersionCheckHandler()
        {
        }

        /// <summary>
        /// Builds a WinTrustFileInfo in unmanaged memory and points WinTrustData at it. Only a zero
        /// return from WinVerifyTrust counts as trusted; any other code gives false.
        /// </summary>
        private static bool IsSignatureTrusted(string filePath)
        {
            var fileInfo = new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = filePath };
            IntPtr pFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            // Passes false because the freshly allocated block holds no earlier structure to
            // release.
            Marshal.StructureToPtr(fileInfo, pFile, false);
            // No UI, no revocation check, a file to verify, no state kept.
            var data = new WinTrustData { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, fdwRevocationChecks = 0, dwUnionChoice = 1, pFile = pFile };
            try
            {
                // Passes IntPtr.Zero as the window handle; the GUID selects the verification
                // action that WinVerifyTrust performs.
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string made by
                // StructureToPtr, then FreeHGlobal frees the block itself. Both run even if the
                // call throws.
                Marshal.DestroyStructure(pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }

        /// <summary>
        /// Uses sequential layout with Unicode strings so the fields line up with the native
        /// WINTRUST_FILE_INFO and the path marshals as a wide-character pointer; hFile and
        /// pgKnownSubject stay zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Field order must match the native WINTRUST_DATA, and cbStruct carries its marshaled
        /// size; every field not set by IsSignatureTrusted stays zero.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
        }

        /// <summary>
        /// Marshals the Guid as a pointer to a GUID, matching the native signature that takes the
        /// action ID by reference.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);
    }
}
