/*
 * Lets code write AleAppId == path or AleAppId != path to build a match condition whose value is
 * the byte blob that WfpObject.GetAppId returns for that path.
 */
using System;

namespace WindowsService.Foundation.WfpInterop
{
    sealed class AppIdField : Field
    {
        internal AppIdField(Guid key) : base(key) { }

        /// <summary>
        /// C# requires == and != to be overloaded together, so both operators exist and differ only
        /// in the MatchType.
        /// </summary>
        public static Condition operator ==(AppIdField field, string path)
        {
            return new MatchCondition(field, MatchType.Equal, WfpValue.CreateByteBlob(WfpObject.GetAppId(path)));
        }

        public static Condition operator !=(AppIdField field, string path)
        {
            return new MatchCondition(field, MatchType.NotEqual, WfpValue.CreateByteBlob(WfpObject.GetAppId(path)));
        }
    }
}
