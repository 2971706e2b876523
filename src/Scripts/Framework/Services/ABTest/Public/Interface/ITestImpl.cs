/*
 * Per-test hook identified by slug, called with the instance data on registration success and with
 * a key on exit.
 */
namespace BrataRen.Framework.Services.ABTest
{
    public interface ITestImpl
    {
        string TestSlug { get; }

        void RegisterSuccessHandler(ABTestInstanceData i_testInstanceData);

        void ExitTestHandler(string i_testKey);
    }
}
