/*
 * Locates iTunes on Windows. The install folder comes from the iTunes registry key's InstallDir
 * value, with Program Files\iTunes as the fallback. The version is the file version of iTunes.exe
 * in that folder, or "" when the file or its version resource is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ToolsBag.Tool
{
    public enum FolderType
    {
        iTunesBaseFolder
    }

    public static class Tools
    {
        /// <summary>
        /// iTunes的安装目录：注册表中的InstallDir，没有时为Program Files\iTunes
        /// </summary>
        public static string iTunesFolderPath(FolderType folderType)
        {
            // Registry.GetValue returns null when the key or value is absent, and the as-cast also
            // turns a non-string value into null, so both cases take the fallback.
            string installDir = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Apple Computer, Inc.\\iTunes", "InstallDir", null) as string;
            if (string.IsNullOrEmpty(installDir))
            {
                installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "iTunes");
            }
            return installDir;
        }

        /// <summary>
        /// 系统中iTunes.exe的文件版本
        /// </summary>
        public static string GetSystemiTunesVersion()
        {
            return GetSystemiTunesVersion(Path.Combine(iTunesFolderPath(FolderType.iTunesBaseFolder), "iTunes.exe"));
        }

        /// <summary>
        /// 指定iTunes.exe的文件版本，文件不存在或没有版本信息时为""
        /// </summary>
        public static string GetSystemiTunesVersion(string itunesPath)
        {
            // Checked first because FileVersionInfo.GetVersionInfo throws FileNotFoundException
            // for a missing file.
            if (string.IsNullOrEmpty(itunesPath) || !File.Exists(itunesPath))
            {
                return "";
            }
            string version = FileVersionInfo.GetVersionInfo(itunesPath).FileVersion;
            return string.IsNullOrEmpty(version) ? "" : version;
        }
    }
}
