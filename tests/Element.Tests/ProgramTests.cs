namespace Element.Tests
{
    public class ProgramTests
    {
        public static int CrashScreen() { return 0; }
    }
}
