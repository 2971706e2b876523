/*
 * Tests two UI building blocks on their own. The first is the data-binding Context, whose
 * listeners hear value changes. The second is UINavigationController, whose view stack is pushed,
 * closed and popped on a reset engine (Engine.Fresh). Engine.Run(0.5f) ticks the engine after each
 * step so view changes finish before the asserts. A small Controller records the appear and
 * disappear callbacks it receives.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.UI;
using UnityEngine;
using Xunit;
using DataContext = BrataRen.Framework.DataBinding.Core.Context;

namespace CityMerge.Tests.Core
{
    public class DataContextTests
    {
        [Fact]
        public void ListenersHearChangesOnlyUntilTheyDeregister()
        {
            DataContext context = new DataContext("test");
            context.SetValue("ui.shop.active", false);
            List<object> heard = new List<object>();
            Action<object> listener = heard.Add;

            // RegisterListener returns the key's current value, false here.
            Assert.Equal(false, context.RegisterListener("ui.shop.active", listener));
            context.SetValue("ui.shop.active", true);
            context.SetValue("ui.shop.active", true);
            context.SetValue("ui.shop.active", null);
            context.DeregisterListener("ui.shop.active", listener);
            context.SetValue("ui.shop.active", false);

            // Only the change to true is heard: the repeated true and the null are not heard, and
            // the final false comes after deregistration. That false is still stored, as GetValue
            // shows.
            Assert.Equal(new object[] { true }, heard);
            Assert.Equal(false, context.GetValue("ui.shop.active"));
        }
    }

    public class UINavigationTests
    {
        /// <summary>
        /// Records each callback in order, so a test can compare the exact sequence.
        /// </summary>
        class Controller : IUIController
        {
            public readonly List<string> calls = new List<string>();
            public void OnViewAppear() { calls.Add("appear"); }
            public void OnViewDisappear() { calls.Add("disappear"); }
        }

        static UIView View(string id)
        {
            // A RectTransform is added before the UIView on each bare object.
            GameObject go = new GameObject(id);
            go.AddComponent<RectTransform>();
            return go.AddComponent<UIView>();
        }

        [Fact]
        public void PushStacksViewsAndCloseRemovesAndHidesThemWithTheControllerCallbacks()
        {
            Engine.Fresh();
            UINavigationController nav = new GameObject("canvas").AddComponent<UINavigationController>();
            UIView shop = View("shop_panel");
            UIView settings = View("settings_panel");
            Controller shopController = new Controller();
            nav.RegisterController(shopController, "shop_panel");
            // A view stays inactive until it is pushed, and an empty stack shows no panel.
            Assert.False(shop.gameObject.activeSelf);
            Assert.False(nav.IsShowingPanel());

            nav.PushView("shop_panel");
            nav.PushView("settings_panel");
            // An unknown id adds nothing, so settings stays on top.
            nav.PushView("no_such_panel");
            Engine.Run(0.5f);
            Assert.Same(settings, nav.CurrentView);
            Assert.True(shop.gameObject.activeSelf && settings.gameObject.activeSelf);
            // Only the shop has a registered controller, and it hears appear once.
            Assert.Equal(new[] { "appear" }, shopController.calls);

            // Closing a view that is not on top removes and hides it and calls disappear, while
            // the top view stays current.
            nav.CloseView("shop_panel");
            Engine.Run(0.5f);
            Assert.Equal(new[] { "appear", "disappear" }, shopController.calls);
            Assert.False(shop.gameObject.activeSelf);
            Assert.Same(settings, nav.CurrentView);

            nav.CloseCurrentView();
            Engine.Run(0.5f);
            Assert.False(settings.gameObject.activeSelf);
            Assert.False(nav.IsShowingPanel());
        }

        [Fact]
        public void AnAlwaysShownViewStaysVisibleAndCannotBeClosedOrPopped()
        {
            Engine.Fresh();
            UINavigationController nav = new GameObject("canvas").AddComponent<UINavigationController>();
            GameObject hudObject = new GameObject("hud");
            // The object is inactive while UIView is added, and active again only after alwaysShow
            // is set, so the view activates with the flag already on.
            hudObject.SetActive(false);
            hudObject.AddComponent<RectTransform>();
            UIView hud = hudObject.AddComponent<UIView>();
            hud.alwaysShow = true;
            hudObject.SetActive(true);
            Controller hudController = new Controller();
            nav.RegisterController(hudController, "hud");

            // Push, close by id and pop must all leave the always-shown view current and visible,
            // with a single appear and no disappear.
            nav.PushView(hud);
            nav.CloseView("hud");
            nav.PopView();
            Engine.Run(0.5f);

            Assert.Same(hud, nav.CurrentView);
            Assert.True(hudObject.activeSelf);
            Assert.Equal(new[] { "appear" }, hudController.calls);
        }
    }
}
