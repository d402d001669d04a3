/*
 * Groups four delegates for the points before and after a view shows or hides.
 */
using System;

namespace _Combo
{
    class ViewCallbacks
    {
        public Action BeforeShow;
        public Action BeforeHide;
        public Action AfterShow;
        public Action AfterHide;
    }
}
