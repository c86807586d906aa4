/*
 * Declares the MAUI WinUI application class; its constructor only calls the base constructor.
 */
using Microsoft.Win32;


namespace NESSviewer;

public partial class App : MauiWinUIApplication
{
    public App()
        : base()
    {
    }

}
