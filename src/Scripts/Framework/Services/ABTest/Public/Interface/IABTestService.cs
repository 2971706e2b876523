namespace BrataRen.Framework.Services.ABTest
{
    public interface IABTestService : IService
    {
        ABTestInstanceData GetRegisteredTest();

        /**
         * Returns true if there are active A/B tests running, false otherwise.
         * If this function returns true, that means SDK completed the boot normally
         * and player has been aligned to their A/B test groups if qualified.
         */
        bool IsInABTest();

        /**
         * Returns true as long as A/B test of SDK is STILL csurrently under loading which
         * means that boot process is not yet finished with one of the outputs
         * ( IsABTestLoaded, IsInABTest, NotInABTest )
         */
        bool IsABTestLoading();

        /**
         * Returns true if SDK boot ended. In the finished boot either there
         * were an active running test of player is in one of the A/B test tem and SDK
         * aligned the player
         * or
         * there is no active test running or player is not qualified for current
         * tests.
         */
        bool IsABTestLoaded();

        /**
         * Returning a boolean if game is taken out of test (offline or success) after init
         */
        bool ForceToExitCurrentTest();
    }
}
