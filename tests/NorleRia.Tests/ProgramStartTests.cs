/*
 * Checks page navigation in the running program: a navigate message sent on the default messenger
 * changes the shown page, and a Screen command naming an unknown page key leaves the current page
 * in place.
 */
using CommunityToolkit.Mvvm.Messaging;
using MauiHost;
using NorleRia.Messages;
using NorleRia.Services;
using NorleRia.Views;

namespace NorleRia.Tests;

[Collection("app")]
public class ProgramStartTests(AppHost app)
{
    [Fact]
    public void Navigate_message_switches_the_shown_page()
    {
        var shown = app.Run(() =>
        {
            // The message key "Config" shows the page titled Options; the three asserts check that
            // the host, RootNavPage and the ViewActivity service agree.
            WeakReferenceMessenger.Default.Send(new NavigateToPageMessage("Config"));
            return app.Host.ShownPage?.Title;
        });

        Assert.Equal("Options", shown);
        Assert.Equal("Options", RootNavPage.ShownPageKey);
        Assert.Equal("Options", app.Host.Services.GetService(typeof(ViewActivity)) is ViewActivity a ? a.ShownPage : null);

        app.Run(() => Screen.Execute(app.Host, "tap NavDashboard"));
        Assert.Equal("Dashboard", RootNavPage.ShownPageKey);
    }

    [Fact]
    public void Unknown_page_key_keeps_the_shown_page()
    {
        var before = app.Run(() => Screen.Execute(app.Host, "go Files"));
        var after = app.Run(() => Screen.Execute(app.Host, "go Nowhere"));

        Assert.Equal("page: Files", before);
        Assert.Equal("page: Files", after);
    }
}
