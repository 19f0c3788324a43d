using System;

namespace Velvenor.NetCim6.OsdHandler.Asset
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Shapes;


    public class NetCimLogo : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.Canvas Ebene_1;
        internal System.Windows.Controls.Canvas g3353;
        internal System.Windows.Controls.Canvas g3355;
        internal System.Windows.Shapes.Path path3357;
        internal System.Windows.Controls.Canvas g3359;
        internal System.Windows.Shapes.Path path3361;
        internal System.Windows.Shapes.Path path3363;
        internal System.Windows.Shapes.Path path3365;

        private bool _contentLoaded;

        public NetCimLogo()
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
            System.Uri resourceLocater = new System.Uri("/NetCimSysTrayApp;component/asset/netcimlogo.xaml", System.UriKind.Relative);

#line 1 "..\..\Asset\NetCimLogo.xaml"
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
                    this.Ebene_1 = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 2:
                    this.g3353 = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 3:
                    this.g3355 = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 4:
                    this.path3357 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 5:
                    this.g3359 = ((System.Windows.Controls.Canvas)(target));
                    return;
                case 6:
                    this.path3361 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 7:
                    this.path3363 = ((System.Windows.Shapes.Path)(target));
                    return;
                case 8:
                    this.path3365 = ((System.Windows.Shapes.Path)(target));
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
