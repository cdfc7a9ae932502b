using System;
using Autofac;
using Autofac.Core;
using RstInterfaces.About;
using Xunit;

namespace RstModels.Tests
{
    public class AboutTests
    {
        [Fact]
        public void CopyrightNoticeDescribesTheNamedAssembly()
        {
            using var storage = new TestStorage();

            var notice = storage.Container.Resolve<ICopyrightNotice>(new NamedParameter("assemblyName", "RstModels"));

            Assert.Equal("RstModels", notice.ComponentName);
            Assert.NotEmpty(notice.Version);
            Assert.NotEmpty(notice.LegalCopyright);
            Assert.Equal($"RstModels {notice.Version}", notice.FullName);

            // Autofac wraps an exception thrown while constructing a component in a
            // DependencyResolutionException, so the test reaches the ArgumentException through
            // GetBaseException, which returns the innermost exception.
            var error = Assert.Throws<DependencyResolutionException>(() => storage.Container.Resolve<ICopyrightNotice>(new NamedParameter("assemblyName", "")));
            Assert.IsType<ArgumentException>(error.GetBaseException());
        }
    }
}
