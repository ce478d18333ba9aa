/*
 * Tests three behaviours: a Notifier broadcasting to its optional first handler and then its
 * registered handlers, a ViewInterface locating embedded resources by a case-sensitive prefix, and
 * GetInitializedView loading a view DLL. The notifier test records each handler call in a shared
 * list. The view test compiles a small assembly at runtime and deletes it afterwards.
 */
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using Zalvazo.Interfaces;
using Xunit;

namespace ProfileEditor.Tests
{
    public class ZalvazoTests
    {
        /// <summary>
        /// Each handler appends a tag such as "a1" here. xUnit creates a new class instance for
        /// each test, so the list starts empty.
        /// </summary>
        List<string> heard = new List<string>();
        void A(int n) { heard.Add("a" + n); }
        void B(int n) { heard.Add("b" + n); }

        [Fact]
        public void NotifierCallsTheFirstHandlerFirstAndUnregistersAnEqualHandler()
        {
            Notifier<int> notifier = new Notifier<int>();
            notifier.Register(A);
            notifier.Register(B);
            notifier.OptionalFirstHandler = delegate (int n) { heard.Add("first" + n); };
            notifier.Broadcast(1);
            // This is a new delegate instance, but it wraps the same method on the same target, so
            // it compares equal to the registered one. The test expects only A to drop out of the
            // second broadcast.
            notifier.Unregister(new Handler<int>(A));
            notifier.Broadcast(2);
            Assert.Equal(new[] { "first1", "a1", "b1", "first2", "b2" }, heard);
        }

        [Fact]
        public void ViewInterfaceFindsASkinByItsExactPrefix()
        {
            System.Reflection.Assembly assembly = typeof(ZalvazoTests).Assembly;
            ViewInterface skin = new ViewInterface(assembly, "Skin");
            Assert.True(skin.IsValidResource);
            Assert.NotNull(skin.OpenStream("sample.pr0"));
            // The stream name is expected to match case-sensitively.
            Assert.Null(skin.OpenStream("Sample.pr0"));
            Assert.False(new ViewInterface(assembly, "skin").IsValidResource);
            Assert.False(new ViewInterface(assembly, "Ski").IsValidResource);
        }

        [Fact]
        public void GetInitializedViewMakesTheConcreteViewBehindAnAbstractOne()
        {
            string path = Zalvazo.Views.ProfileDirectory.Directory.Views + "ZalvazoTestsView.dll";
            // The DLL goes into the Views directory under the file name that GetInitializedView is
            // given below.
            CompilerParameters options = new CompilerParameters(new[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll",
                typeof(IDeviceView).Assembly.Location, typeof(BraveRia.Schema.SD.Profile).Assembly.Location }, path);
            CompilerResults built = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options,
                "public abstract class Base : TorvavoProfileCommon.ViewBase, Zalvazo.Interfaces.IDeviceView { public void Initialize(Zalvazo.Interfaces.IGetStreamData r) {}"
                + " public void InitEvents(Zalvazo.Interfaces.IProfileEvents e) {} public void InitData(BraveRia.Schema.SD.Profile p, BraveRia.Schema.SD.Controller c) {}"
                + " public string ViewName { get; set; } public System.Drawing.Icon ViewIcon { get; set; } public void Close() {} } public class Concrete : Base {}");
            try
            {
                // This check sits inside the try block so the compiled file is deleted even when
                // compilation fails.
                Assert.Empty(built.Errors);
                Assert.Equal("Concrete", Zalvazo.Views.ViewHelpers.GetInitializedView("ZalvazoTestsView.dll", null, null, null).GetType().Name);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
