using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// The Account tiles: amount due, open compliance, architectural requests, eStatements, invoices
/// and the membership card.
/// </summary>
[Collection("app")]
public class AccountTilesTests
{
    readonly AppFixture _app;

    public AccountTilesTests(AppFixture app)
    {
        _app = app;
    }

    [Fact]
    public void MembershipCard_ShowsTheNameAndBarcode_AndAddToWalletStartsGooglePay()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Tap("Membership Card"));

        var screen = _app.Screen;
        Assert.StartsWith("== MembershipCardPage ==", screen);
        Assert.Contains("Jane Carter", screen);
        Assert.Contains("104217", screen);
        Assert.Contains("█", screen);

        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            Assert.True(phone.Tap("wallet.png"));
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Matches(@"would start: android\.intent\.action\.VIEW http://127\.0\.0\.1:\d+/wallet/save/\S+ flags NewTask", printed.ToString());
    }

    [Fact]
    public void MembershipCard_NoCard_OffersContactThenGoesBack()
    {
        var phone = _app.SignIn(BoardMember, BoardMemberPassword);

        phone.Tap("Membership Card");

        Assert.Contains("there is no Membership Card for you", _app.Screen);
        phone.Tap("Contact");
        Assert.Contains(phone.Opened, opened => opened.StartsWith("mail to support@membership.example: Account #500100102"));
        Assert.StartsWith("== LandingPage ==", _app.Screen);
    }
}
