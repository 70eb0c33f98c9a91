/*
 * Checks the global error state that Utils.ResumeNext fills: the failure's number and text stay in
 * GlobalException.Instance until Clear.
 */
using System.IO;
using Microsoft.VisualBasic;
using MigrationSupport;
using Xunit;

namespace telroRia.Tests
{
    public class ErrorStateTests
    {
        [Fact]
        public void ResumeNextRecordsTheErrorUntilCleared()
        {
            // ResumeNext returns true when the action failed; a missing key gives error 5, with
            // the key named.
            Assert.True(Utils.ResumeNext(() => QUAVEZACollections.GetCollectionItem_vnt(new Collection(), "width")));
            Assert.Equal(5, GlobalException.Instance.Number);
            Assert.Equal("Keyed item does not exist in collection. Key: width", GlobalException.Instance.Description);

            GlobalException.Clear();
            Assert.Equal(0, GlobalException.Instance.Number);
            Assert.Equal("", GlobalException.Instance.Description);
        }

        [Fact]
        public void FileIsLockedOnlyWhileAnotherHoldsIt()
        {
            string path = Path.GetTempFileName();
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.True(ModMain.FileLocked_bln(path));
            // Once the exclusive handle is closed, the same check finds the file free and leaves
            // no error recorded.
            Assert.False(ModMain.FileLocked_bln(path));
            Assert.Equal(0, GlobalException.Instance.Number);
        }
    }
}
