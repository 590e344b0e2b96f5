/*
 * Exposes two process-wide static lists of CodeTitle entries.
 */
using System.Collections.Generic;

namespace BELVADEX.Caller.Framework.Utils
{
    public partial class NativePlace
    {
        /// <summary>
        /// Starts null until assigned, and every caller shares the same list.
        /// </summary>
        public static List<CodeTitle> Natives;
        public static List<CodeTitle> Provinces;
    }
}
