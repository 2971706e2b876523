namespace BrataRen.Framework.Services.ABTest
{
    public abstract class AbstractTestImpl : ITestImpl
    {
        public string TestSlug { get; private set;}

        private AbstractTestImpl() { }

        protected AbstractTestImpl(string i_testSlug)
        {
            this.TestSlug = i_testSlug;
        }

        /// <summary>
        /// This method should be the place where client implementation of the test should be initialized.
        /// If for some reason initialization fails (e.g: missing required parameters, etc)
        /// put the <code>ITestImpl</code> in a state where all the inner methods are not interfering with the app behaviour (code protection)
        /// </summary>
        /// <param name="i_testInstanceData"></param>
        public abstract void RegisterSuccessHandler(ABTestInstanceData i_testInstanceData);

        /// <summary>
        /// This method should be where all the required actions to exit the test are made, e.g. resetting settings configured by the registerSuccessHandler method
        /// </summary>
        /// <param name="i_testKey"></param>
        public abstract void ExitTestHandler(string i_testKey);


    }
}
