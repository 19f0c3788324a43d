using System;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;


    public class Loading45 : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Media.Animation.Storyboard MetroLoadingAnimation1;
        internal System.Windows.Media.Animation.Storyboard MetroLoadingAnimation2;
        internal System.Windows.Media.Animation.Storyboard MetroLoadingAnimation3;
        internal System.Windows.Media.Animation.Storyboard MetroLoadingAnimation4;
        internal System.Windows.Media.Animation.Storyboard MetroLoadingAnimation5;
        internal System.Windows.Controls.Border p0;
        internal System.Windows.Controls.Border p1;
        internal System.Windows.Controls.Border p2;
        internal System.Windows.Controls.Border p3;
        internal System.Windows.Controls.Border p4;

        private bool _contentLoaded;

        public Loading45()
        {
            this.InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/NetCimSysTrayApp;component/asset/loading45.xaml", System.UriKind.Relative);

#line 1 "..\..\Asset\Loading45.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.MetroLoadingAnimation1 = ((System.Windows.Media.Animation.Storyboard)(target));
                    return;
                case 2:
                    this.MetroLoadingAnimation2 = ((System.Windows.Media.Animation.Storyboard)(target));
                    return;
                case 3:
                    this.MetroLoadingAnimation3 = ((System.Windows.Media.Animation.Storyboard)(target));
                    return;
                case 4:
                    this.MetroLoadingAnimation4 = ((System.Windows.Media.Animation.Storyboard)(target));
                    return;
                case 5:
                    this.MetroLoadingAnimation5 = ((System.Windows.Media.Animation.Storyboard)(target));
                    return;
                case 6:
                    this.p0 = ((System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    this.p1 = ((System.Windows.Controls.Border)(target));
                    return;
                case 8:
                    this.p2 = ((System.Windows.Controls.Border)(target));
                    return;
                case 9:
                    this.p3 = ((System.Windows.Controls.Border)(target));
                    return;
                case 10:
                    this.p4 = ((System.Windows.Controls.Border)(target));
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
