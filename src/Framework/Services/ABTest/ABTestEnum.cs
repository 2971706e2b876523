/*
 * Outcomes of an A/B flow with NONE as default, plus weak or strict test policies.
 */
namespace BrataRen.Framework.Services.ABTest
{
    public enum EnumABFlowEndStatus
    {
        NONE,
        SUCCESS,
        FAIL,
        IN_TEST,
    }

    public enum EnumTestImplPolicy
    {
        WEAK,
        STRICT,
    }
}
