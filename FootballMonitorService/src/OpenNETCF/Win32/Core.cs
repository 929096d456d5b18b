namespace OpenNETCF.Win32
{
	using System;
	using System.Runtime.InteropServices;
	using Microsoft.Win32;
	using System.Windows.Forms;

	/// <summary>
	/// Provides access to native system error descriptions
	/// </summary>
	public sealed class Core 
	{
        /// <summary>
        /// FormatMessage() flags
        /// </summary>
        /// <seealso cref="OpenNETCF.Win32.Core.FormatMessage"/>
        [Flags]
        public enum FormatMessageFlags
        {
            /// <summary>
            /// MAX_WIDTH_MASK
            /// </summary>
            MaxWidthMask = 0xff,
            /// <summary>
            /// FORMAT_MESSAGE_ALLOCATE_BUFFER
            /// </summary>
            AllocateBuffer = 0x00000100,
            /// <summary>
            /// FORMAT_MESSAGE_IGNORE_INSERTS
            /// </summary>
            IgnoreInserts = 0x00000200,
            /// <summary>
            /// FORMAT_MESSAGE_FROM_STRING
            /// </summary>
            FromString = 0x00000400,
            /// <summary>
            /// FORMAT_MESSAGE_FROM_HMODULE
            /// </summary>
            FromHModule = 0x00000800,
            /// <summary>
            /// FORMAT_MESSAGE_FROM_SYSTEM
            /// </summary>
            FromSystem = 0x00001000,
            /// <summary>
            /// FORMAT_MESSAGE_ARGUMENT_ARRAY
            /// </summary>
            ArgumentArray = 0x00002000
        }

        /// <summary>
        /// Provides a string with system error descriptions
        /// </summary>
        /// <param name="dwFlags">FormatMessage() flags</param>
        /// <param name="lpSource">Message source DLL; may be NULL</param>
        /// <param name="dwMessageId">Message ID</param>
        /// <param name="dwLanguageId">Language ID</param>
        /// <param name="lpBuffer">Pointer to resulting string</param>
        /// <param name="nSize">Size of lpBuffer in characters</param>
        /// <param name="Arguments">Format string arguments</param>
        /// <returns>Length of resulting string without null termination character</returns>
        [DllImport("coredll", EntryPoint="FormatMessageW")]
        internal extern static int FormatMessage(FormatMessageFlags dwFlags, int lpSource, int dwMessageId, int dwLanguageId, out IntPtr lpBuffer,
            int nSize, int[] Arguments);
	};
}
