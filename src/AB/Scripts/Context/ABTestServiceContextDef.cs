/*
 * Registers and validates the ctx/abservice configuration context. Init creates the context
 * holding only the SDK version, and a host may add the optional keys listed in
 * ABTestServiceConsts.Context. Validate requires a non-empty SDKVersion and, for each optional key
 * that is present, checks the stored object's runtime type against what the Config getters cast
 * to. Every problem is gathered into one reason string instead of stopping at the first failure.
 */
using System.Text;
using System.Collections.Generic;

using BrataRen.Framework.Context;

using Newtonsoft.Json;
using BrataRen.Framework.Core;

using BrataRen.Framework.Logger;

namespace BrataRen.Framework.Services.ABTest
{
    public class ABTestServiceContextDef : BrataRen.Framework.Context.ISubContextDef
    {
        #region implemented members of ISubContextDef

        public void Init()
        {
            ContextBuilder.Create()
            .BeginContext(ABTestServiceConsts.Context.NAME)
                .PutData("SDKVersion", ABTestServiceConsts.SDK_VERSION, false)
            .EndContext();
        }

        /// <summary>
        /// Example of a failing result: "Problem on context parameters : [ctx/abservice]:
        /// Invalid:forcedisable,Invalid:testimplementations," when both of those entries hold the
        /// wrong type.
        /// </summary>
        public bool Validate(out string i_reason)
        {
            bool isValid = true;
            StringBuilder sb = new StringBuilder();
            i_reason = null;

            BrataRen.Framework.Context.Context context = BrataRen.Framework.Context.Context.GetInstance();
            if (context.HasContext(ABTestServiceConsts.Context.NAME) == false)
            {
                isValid = false;
                sb.Append("Context ").Append(ABTestServiceConsts.Context.NAME).Append("is missing.");
            }
            else
            {
                // The header is appended before any check runs, so it only reaches i_reason if a
                // later check fails.
                sb.Append("Problem on context parameters : [").Append(ABTestServiceConsts.Context.NAME).Append("]: ");

                //[MANDATORY]
                if (context.ContainsData(ABTestServiceConsts.Context.NAME, "SDKVersion") == false
                 || context.GetData(ABTestServiceConsts.Context.NAME, "SDKVersion") == null
                 || string.IsNullOrEmpty((string)context.GetData(ABTestServiceConsts.Context.NAME, "SDKVersion")))
                {
                    isValid = false;
                    sb.Append("Missing:").Append("SDKVersion").Append(",");
                }

                //[OPTIONAL]
                if (context.ContainsData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS)
                    && (context.GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS) is long) == false)
                {
                    // An absent key passes; a present key fails when its value is null or anything
                    // other than a boxed long, matching the unboxing done in Config.
                    isValid = false;
                    sb.Append("Invalid:").Append(ABTestServiceConsts.Context.KEY__REGISTER_TEST_CALL_TIME_LIMIT_SECONDS).Append(",");
                }

                //[OPTIONAL]
                if (context.ContainsData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__FORCE_DISABLE)
                    && (context.GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__FORCE_DISABLE) is bool) == false)
                {
                    // Same rule for force-disable: a boxed bool is required, so a string such as
                    // "true" fails.
                    isValid = false;
                    sb.Append("Invalid:").Append(ABTestServiceConsts.Context.KEY__FORCE_DISABLE).Append(",");
                }

                //[OPTIONAL]
                if (context.ContainsData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS))
                {
                    // A present but null entry fails here too. The value must be a List<ITestImpl>
                    // or a subclass of it, so a List<MockTestImpl> or an array of ITestImpl is
                    // rejected.
                    if (context.GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS) == null
                        || (context.GetData(ABTestServiceConsts.Context.NAME, ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS) is List<ITestImpl>) == false)
                    {
                        isValid = false;
                        sb.Append("Invalid:").Append(ABTestServiceConsts.Context.KEY__TEST_IMPLEMENTATIONS).Append(",");
                    }
                }
            }

            // i_reason stays null on success; on failure sb always holds either the
            // missing-context text or the header, so the length test never blocks the reason.
            if (isValid == false && sb.Length > 0)
            {
                i_reason = sb.ToString();
            }

            return isValid;
        }

        #endregion
    }
}
