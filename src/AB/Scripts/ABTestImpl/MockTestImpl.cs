/*
 * A do-nothing test implementation with a fixed slug whose register and exit handlers leave app
 * state untouched.
 */
namespace BrataRen.Framework.Services.ABTest
{
    public class MockTestImpl : AbstractTestImpl
    {
        public MockTestImpl() : base("mock_test_impl_key") { }

        public override void RegisterSuccessHandler(ABTestInstanceData i_testInstanceData)
        {
           
        }

        public override void ExitTestHandler(string i_testKey)
        {
        }
    }
}
