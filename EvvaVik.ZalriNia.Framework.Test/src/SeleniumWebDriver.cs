/*
 * Wraps a Selenium WebDriver so tests can use it through IWebDriver and the same capability
 * interfaces while it also carries two pieces of state of its own. Apart from BaseUri, DialogStack
 * and Initialize, each member passes straight to the wrapped driver, so results, exceptions and
 * session lifetime are the wrapped driver's. The extra state is a base address and a lazily
 * created stack of strings. Initialize sets the address and drops the stack, so the next
 * DialogStack read starts empty. Disposing the wrapper, synchronously or asynchronously, disposes
 * the wrapped driver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using OpenQA.Selenium;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Internal;
using OpenQA.Selenium.VirtualAuth;

namespace EvvaVik.ZalriNia.Framework.Test
{
    public class SeleniumWebDriver : IWebDriver, IDisposable, IFindsElement, ITakesScreenshot, ISupportsPrint, IActionExecutor, IAllowsFileDetection, IJavaScriptExecutor, IHasCapabilities, IHasCommandExecutor, IHasSessionId, ICustomDriverCommandExecutor, IHasVirtualAuthenticator
    {
        /// <summary>
        /// The driver that every forwarded call goes to; the constructor sets it once and nothing
        /// replaces it afterwards.
        /// </summary>
        private readonly WebDriver baseWebDriver;
        /// <summary>
        /// Null until DialogStack is first read, and null again after Initialize; read it through
        /// DialogStack so callers never see null.
        /// </summary>
        private Stack<string> dialogStack;
        /// <summary>
        /// Keeps the field out of debugger views; the value stays visible through BaseUri.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Uri baseUri;

        /// <summary>
        /// Holds the given driver without copying it, so the caller and the wrapper share one
        /// browser session.
        /// </summary>
        public SeleniumWebDriver(WebDriver baseWebDriver)
        {
            this.baseWebDriver = baseWebDriver;
        }

        /// <summary>
        /// Only stored here; no forwarded call reads it, so setting it does not move the browser.
        /// </summary>
        public Uri BaseUri
        {
            get => baseUri;
            set => baseUri = value;
        }

        /// <summary>
        /// Setting Url makes the wrapped driver load that address, the same as Navigate().GoToUrl.
        /// </summary>
        public string Url
        {
            get => baseWebDriver.Url;
            set => baseWebDriver.Url = value;
        }

        public string Title => baseWebDriver.Title;

        public string PageSource => baseWebDriver.PageSource;

        public string CurrentWindowHandle => baseWebDriver.CurrentWindowHandle;

        public ReadOnlyCollection<string> WindowHandles => baseWebDriver.WindowHandles;

        public bool IsActionExecutor => baseWebDriver.IsActionExecutor;

        public IFileDetector FileDetector
        {
            get => baseWebDriver.FileDetector;
            set => baseWebDriver.FileDetector = value;
        }

        public ICapabilities Capabilities => baseWebDriver.Capabilities;

        public ICommandExecutor CommandExecutor => baseWebDriver.CommandExecutor;

        public SessionId SessionId => baseWebDriver.SessionId;

        /// <summary>
        /// Creates the stack on first read, with room for three entries before it has to grow, and
        /// returns that same instance until Initialize clears the field; for example, if three
        /// entries are pushed and Initialize runs, the next read gives a new stack with Count 0.
        /// </summary>
        internal Stack<string> DialogStack => dialogStack ?? (dialogStack = new Stack<string>(3));

        /// <summary>
        /// Prepares the wrapper for an action against the specified base address: sets BaseUri and
        /// drops the dialogs left from an earlier action. The browser is not navigated.
        /// </summary>
        internal void Initialize(Uri baseUri)
        {
            this.baseUri = baseUri;
            this.dialogStack = null;
        }

        public void Close() => baseWebDriver.Close();

        /// <summary>
        /// Quit ends the whole session, while Close above closes only the current window.
        /// </summary>
        public void Quit() => baseWebDriver.Quit();

        public IOptions Manage() => baseWebDriver.Manage();

        public INavigation Navigate() => baseWebDriver.Navigate();

        public ITargetLocator SwitchTo() => baseWebDriver.SwitchTo();

        public IWebElement FindElement(By by) => baseWebDriver.FindElement(by);

        public ReadOnlyCollection<IWebElement> FindElements(By by) => baseWebDriver.FindElements(by);

        /// <summary>
        /// args is passed on as the same array, so it is not wrapped in a second params array and
        /// the script still receives each argument separately.
        /// </summary>
        public object ExecuteScript(string script, params object[] args) => baseWebDriver.ExecuteScript(script, args);

        public object ExecuteScript(PinnedScript script, params object[] args) => baseWebDriver.ExecuteScript(script, args);

        public object ExecuteAsyncScript(string script, params object[] args) => baseWebDriver.ExecuteAsyncScript(script, args);

        public IWebElement FindElement(string mechanism, string value) => baseWebDriver.FindElement(mechanism, value);

        public ReadOnlyCollection<IWebElement> FindElements(string mechanism, string value) => baseWebDriver.FindElements(mechanism, value);

        public Screenshot GetScreenshot() => baseWebDriver.GetScreenshot();

        public PrintDocument Print(PrintOptions options) => baseWebDriver.Print(options);

        public void PerformActions(IList<ActionSequence> actionSequenceList) => baseWebDriver.PerformActions(actionSequenceList);

        public void ResetInputState() => baseWebDriver.ResetInputState();

        public object ExecuteCustomDriverCommand(string driverCommandToExecute, Dictionary<string, object> parameters) => baseWebDriver.ExecuteCustomDriverCommand(driverCommandToExecute, parameters);

        public void RegisterCustomDriverCommands(IReadOnlyDictionary<string, CommandInfo> commands) => baseWebDriver.RegisterCustomDriverCommands(commands);

        public bool RegisterCustomDriverCommand(string commandName, CommandInfo commandInfo) => baseWebDriver.RegisterCustomDriverCommand(commandName, commandInfo);

        public string AddVirtualAuthenticator(VirtualAuthenticatorOptions options) => baseWebDriver.AddVirtualAuthenticator(options);

        public void RemoveVirtualAuthenticator(string authenticatorId) => baseWebDriver.RemoveVirtualAuthenticator(authenticatorId);

        public void AddCredential(Credential credential) => baseWebDriver.AddCredential(credential);

        public List<Credential> GetCredentials() => baseWebDriver.GetCredentials();

        public void RemoveCredential(byte[] credentialId) => baseWebDriver.RemoveCredential(credentialId);

        public void RemoveCredential(string credentialId) => baseWebDriver.RemoveCredential(credentialId);

        public void RemoveAllCredentials() => baseWebDriver.RemoveAllCredentials();

        public void SetUserVerified(bool verified) => baseWebDriver.SetUserVerified(verified);

        /// <summary>
        /// Disposes the driver passed to the constructor, so the caller's reference is unusable
        /// once the wrapper is disposed.
        /// </summary>
        public void Dispose() => baseWebDriver.Dispose();

        /// <summary>
        /// Called through IAsyncDisposable: the driver's own method is bound to a newer
        /// System.Threading.Tasks.Extensions than the one the package references bring.
        /// </summary>
        public ValueTask DisposeAsync() => ((IAsyncDisposable)baseWebDriver).DisposeAsync();
    }
}
