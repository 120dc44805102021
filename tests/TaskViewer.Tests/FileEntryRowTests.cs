using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace TaskViewer.Tests
{
    public class FileEntryRowTests
    {
        [Fact]
        public void NameAndSortableVersionOrderRowsAsTheColumnsNeed()
        {
            var folder = Path.Combine(Path.GetTempPath(), "Programs");
            var rows = new[]
            {
                new FileEntryRow { FileName = Path.Combine(folder, "a.exe"), Version = "10.0.1.0" },
                new FileEntryRow { FileName = Path.Combine(folder, "b.exe"), Version = string.Empty },
                new FileEntryRow { FileName = Path.Combine(folder, "c.exe"), Version = "9.5.0.0" }
            };

            Assert.Equal(new[] { "a.exe", "b.exe", "c.exe" }, rows.OrderBy(row => row.Name).Select(row => row.Name));
            Assert.Equal(new[] { "b.exe", "c.exe", "a.exe" }, rows.OrderBy(row => row.SortableVersion).Select(row => row.Name));
        }

        [Fact]
        public void SettingSignedByRaisesPropertyChanged()
        {
            var row = new FileEntryRow();
            var changed = new List<string>();
            row.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            row.SignedBy = "Signer";

            Assert.Equal(new[] { nameof(FileEntryRow.SignedBy) }, changed);
            Assert.Equal("Signer", row.SignedBy);
        }
    }
}
