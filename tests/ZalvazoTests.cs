using System.Collections.Generic;
using Zalvazo.Interfaces;
using Xunit;

namespace ProfileEditor.Tests
{
    public class ZalvazoTests
    {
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
            Assert.Null(skin.OpenStream("Sample.pr0"));
            Assert.False(new ViewInterface(assembly, "skin").IsValidResource);
            Assert.False(new ViewInterface(assembly, "Ski").IsValidResource);
        }
    }
}
