/*
 * Each new instance runs InitializeComponent during construction, before any other use.
 */
using Microsoft.Maui.Graphics;

namespace NorleRia.Resources.Styles;

public partial class Corona
{
    public Corona()
    {
        InitializeComponent();
    }
}
