/*
 * Checks that PropertyUtil.IsPropertyPathReadOnly reports a dotted path as writable while its
 * intermediate Owner object exists and as read-only once Owner is null.
 */
using Xunit;

namespace ILOG.Controls.Gantt.Tests
{
    public class PropertyUtilTests
    {
        private class Owner
        {
            public string Name { get; set; }
        }

        private class Task
        {
            public Owner Owner { get; set; }
        }

        [Fact]
        public void ADottedPathIsEditableOnlyThroughAnIntermediateObject()
        {
            Task task = new Task { Owner = new Owner() };
            Assert.False(PropertyUtil.IsPropertyPathReadOnly("Owner.Name", task));

            task.Owner = null;
            Assert.True(PropertyUtil.IsPropertyPathReadOnly("Owner.Name", task));
        }
    }
}
