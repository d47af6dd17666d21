using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GlobalTriggers;
using Xunit;

namespace GlobalTriggers.Tests
{
    /// <summary>
    /// The enum listing that both trigger configurators use to fill their lists.
    /// </summary>
    public class EnumEnumeratorTests
    {
        [Flags]
        private enum Bits
        {
            /// <summary>
            /// Six spans Two and Four, so the tests cover a member made of several bits.
            /// </summary>
            None = 0, One = 1, Two = 2, Four = 4, Six = 6
        }

        [Fact]
        public void ListsEveryValueAsTheConfiguratorsDo()
        {
            Assert.Equal(new[] { ScreenCorner.TopLeft, ScreenCorner.TopRight, ScreenCorner.BottomLeft, ScreenCorner.BottomRight },
                new EnumEnumerator<ScreenCorner>().AllPossibleValues.ToArray());
            Assert.Contains(Keys.F9, new EnumEnumerator<Keys>().AllPossibleValues);
        }

        [Fact]
        public void EnumeratingAValueYieldsTheMembersWhoseBitsAreAllSetInIt()
        {
            // 5 is One plus Four. Six is left out because its Two bit is unset, and None is not
            // yielded even though a zero value has no bits missing.
            Assert.Equal(new[] { Bits.One, Bits.Four }, new EnumEnumerator<Bits>((Bits)5).ToArray());
        }

        [Fact]
        public void FromEnumerableOrsTheSequence()
        {
            // 1 | 6 gives 7, and an empty sequence gives the zero value.
            Assert.Equal((Bits)7, (Bits)EnumEnumerator<Bits>.FromEnumerable(new[] { Bits.One, Bits.Six }));
            Assert.Equal(Bits.None, (Bits)EnumEnumerator<Bits>.FromEnumerable(new List<Bits>()));
        }

        [Fact]
        public void ATypeThatIsNotAnEnumThrowsWhenEnumerated()
        {
            Assert.Equal("Must be an Enum", Assert.Throws<Exception>(() => new EnumEnumerator<int>(5).ToArray()).Message);
            Assert.Equal("Must be an Enum", Assert.Throws<Exception>(() => new EnumEnumerator<int>().AllPossibleValues.ToArray()).Message);
        }
    }
}
