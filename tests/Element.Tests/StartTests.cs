using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Element.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoGivesWayToPressStart()
        {
            Driver.RunElement(d =>
            {
                Assert.NotNull(d.Active<LogoScreen>());
                d.WaitFor(() => d.Active<StartScreen>() != null, "Press Start");
                Assert.Null(d.Active<LogoScreen>());
            });
        }
    }
}
