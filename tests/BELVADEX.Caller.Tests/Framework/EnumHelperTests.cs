/*
 * Checks that an enum value's Description text is used when present and its name otherwise, and
 * that EnumToList keeps the numeric values.
 */
using System.ComponentModel;
using BELVADEX.Caller.Framework.Utils;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class EnumHelperTests
    {
        private enum Sample
        {
            [Description("甲")]
            A = 1,
            /// <summary>
            /// B has no Description and value 5, so the list must show "B" and 5 rather than an
            /// index.
            /// </summary>
            B = 5,
        }

        [Fact]
        public void DescriptionOrNameAndListKeepValues()
        {
            Assert.Equal("甲", Sample.A.GetDescriptionFromEnumValue());
            Assert.Equal("B", EnumHelper.GetDescriptionFromEnumValue(Sample.B));
            var list = EnumHelper.EnumToList<Sample>();
            Assert.Equal(new[] { 1, 5 }, list.ConvertAll(k => k.Key));
            Assert.Equal("甲", list[0].Value);
        }
    }
}
