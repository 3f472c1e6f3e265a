/*
 * Checks two string helpers on MyFunction: turning modifier symbols into names, and unwrapping
 * braced special characters.
 */
using Xunit;

namespace CommandMenu.Tests
{
    public class MyFunctionTests
    {
        [Fact]
        public void convertKeyModStringNamesEachModifierOnceInFixedOrder()
        {
            // The repeated % yields one Alt, and the names come out in a fixed order, not the
            // input order.
            Assert.Equal("Shift+Ctrl+Alt", MyFunction.convertKeyModString("%^+%"));
            Assert.Equal("Ctrl", MyFunction.convertKeyModString("^"));
            Assert.Equal("", MyFunction.convertKeyModString("a"));
        }

        [Fact]
        public void unescapeSendKeyStringUnwrapsSingleSpecialCharacters()
        {
            Assert.Equal("+^%~()[]{}|!a", MyFunction.unescapeSendKeyString("{+}{^}{%}{~}{(}{)}{[}{]}{{}{}}{|}{!}a"));
            // Multi-letter names and braced plain letters stay wrapped.
            Assert.Equal("{ENTER}{a}", MyFunction.unescapeSendKeyString("{ENTER}{a}"));
        }
    }
}
