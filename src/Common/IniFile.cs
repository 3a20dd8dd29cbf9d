/*
 * Wraps the Win32 private-profile API so callers can read, write and enumerate INI data in one
 * file whose path is fixed at construction. The indexer reads or writes a single key through a
 * 256-character buffer. The two enumerators allocate an unmanaged buffer, let the API fill it with
 * NUL-separated entries, split it into a list or dictionary, then free it. No cache is kept, so
 * every call goes back to the file on disk.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Uninstaller.Common
{
   internal class IniFile
    {
        /// <summary>
        /// Set once in the constructor and passed to every API call.
        /// </summary>
        private string FilePath;

        /// <summary>
        /// 常量定义
        /// </summary>
        private static class ConstantParam
        {
            /// <summary>
            /// Character capacity of the indexer's read buffer; the API truncates longer values to
            /// fit.
            /// </summary>
            public const int MAX_PATH = 256;

            /// <summary>
            /// Buffer size in characters for the enumerators (12288). The allocations double it to
            /// 24576 bytes so the buffer holds that many two-byte characters.
            /// </summary>
            public const int MAX_SIZE = 12 * 1024;
        }

        #region 导入系统API

        /// <summary>
        /// 调用系统API，获取INI Key Value
        /// </summary>
        /// <param name="lpApplicationName">Section名称</param>
        /// <param name="lpKeyName">Key名称</param>
        /// <param name="lpDefault">默认值</param>
        /// <param name="lpReturnedString">Value</param>
        /// <param name="nSize">Value长度</param>
        /// <param name="lpFileName">INI 绝对路径</param>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto)]
        public static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// 调用系统API，在Ini中写入Key Value
        /// </summary>
        /// <param name="lpApplicationName">Section名</param>
        /// <param name="lpKeyName">Key名</param>
        /// <param name="lpString">Value</param>
        /// <param name="lpFileName">Ini路径</param>
        [DllImport("Kernel32.dll", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Auto)]
        public static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// 调用系统API，通过指定的Section名称获取该节的所有的Key名称和对应的Value
        /// </summary>
        /// <param name="lpAppName">Section名称</param>
        /// <param name="lpReturnedString">Buffer</param>
        /// <param name="nSize">Buffer大小</param>
        /// <param name="lpFileName">Ini绝对路径</param>
        /// <returns>Section中稳定的大小</returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileSection", CharSet = CharSet.Auto)]
        public static extern uint GetPrivateProfileSection(string lpAppName, IntPtr lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// 调用系统API，获取整个ini文件中所有的节名称，这里把每个节名称赋给一个字符数组中
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileSectionNames", CharSet = CharSet.Auto)]
        public static extern uint GetPrivateProfileSectionNames(IntPtr lpReturnedString, int nSize, string lpFileName);

        #endregion

        public IniFile(string filePath)
        {
            this.FilePath = filePath;
        }

        /// <summary>
        /// 重载定义索引器，根据section和key名获取Value
        /// </summary>
        public string this[string section, string key]
        {
            get
            {
                StringBuilder returnString = new StringBuilder(ConstantParam.MAX_PATH);
                // A missing section or key leaves the empty default in the buffer, so the getter
                // returns an empty string rather than null.
                GetPrivateProfileString(section, key, string.Empty, returnString, returnString.Capacity, this.FilePath);
                return returnString.ToString();
            }
            set
            {
                WritePrivateProfileString(section, key, value, this.FilePath);
            }
        }


        /// <summary>
        /// 枚举全部sections
        /// </summary>
        /// <returns>节Section名称</returns>
        public List<string> EnumSections()
        {
            List<string> reLines = new List<string>();
            // Allocates MAX_SIZE*2 bytes while passing MAX_SIZE as the character count, so the API
            // can fill the whole buffer with wide characters.
            IntPtr returnString = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(ConstantParam.MAX_SIZE * 2);
            uint returnValue = GetPrivateProfileSectionNames(returnString, ConstantParam.MAX_SIZE, this.FilePath);
            if (returnValue != 0)
            {
                // Reads one character fewer than the count the call reports, then splits on NUL.
                // For example, if the call reports 4 for names a and b, the 3 characters a\0b give
                // the list [a, b].
                string sectionString = Marshal.PtrToStringAuto(returnString, (int)returnValue-1);
                reLines.AddRange(sectionString.Split(new char[] { '\0' }));
            }
            // Released once the text has been copied into a managed string.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(returnString);
            return reLines;
        }



        /// <summary>
        /// 枚举某个Section的所有Key和Value
        /// </summary>
        /// <param name="section">Section名称</param>
        public Dictionary<string, string> EnumKeyValues(string section)
        {
            Dictionary<string, string> _ReDicKeyValues = new Dictionary<string, string>();
            IntPtr returnString = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(ConstantParam.MAX_SIZE * 2);
            // A section that is absent or empty makes the call return 0, so the dictionary stays
            // empty.
            uint returnValue = GetPrivateProfileSection(section, returnString, ConstantParam.MAX_SIZE, this.FilePath);
            try
            {
                if (returnValue != 0)
                {
                    string sectionString = Marshal.PtrToStringAuto(returnString, (int)returnValue-1);

                    foreach (string section_value in sectionString.Split(new char[] { '\0' }))
                    {
                        // Each entry is split at its first '='. An entry without '=' makes IndexOf
                        // return -1 and Substring throw; the finally block still frees the buffer.
                        string key = section_value.Substring(0, section_value.IndexOf("="));
                        string value = section_value.Substring(section_value.IndexOf("=") + 1);
                        // Turns the two-character sequence backslash-n into a real newline, so a
                        // multi-line message can be stored on one INI line.
                        value = value.Replace("\\n", "\n");
                        // Add throws if a key name repeats within the section.
                        _ReDicKeyValues.Add(key, value);
                    }
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(returnString);
            }
            return _ReDicKeyValues;
        }
    }
}
