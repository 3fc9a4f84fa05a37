/*
 * Tests how Notification saves, loads and finds its command. One test writes an array of
 * notifications to JSON through DataContractJsonSerializer, reads the text back, and checks every
 * value that was set. The other sets assembly, class and property names on a notification and
 * expects its Command to be the object held by the static OpenAccount property of this test class.
 */
namespace Ixvatro.Tests.WindowsControls
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using System.Windows.Input;

    using Ixvatro.Windows.Controls.Managers;

    using Xunit;

    /// <summary>
    /// Notifications are saved and loaded as JSON through their data contract, and their command is resolved by name.
    /// NotificationManager itself holds a ListCollectionView, which cannot be loaded where these tests run (Mono has
    /// no PresentationFramework); these tests go through the contract it serializes with.
    /// </summary>
    public class NotificationTests
    {
        /// <summary>
        /// A static auto-property with an initializer holds a single instance, so the Assert.Same
        /// check can compare the resolved command with it.
        /// </summary>
        public static ICommand OpenAccount { get; } = new OpenAccountCommand();

        /// <summary>
        /// A command that does nothing. Its CanExecuteChanged accessors are empty because the tests
        /// never raise or subscribe to the event.
        /// </summary>
        private sealed class OpenAccountCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
            }
        }

        [Fact]
        public void NotificationsSurviveAJsonRoundTrip()
        {
            // The same serializer, typed to IEnumerable<Notification>, both writes and reads, so
            // the JSON shape on load matches what was saved.
            var serializer = new DataContractJsonSerializer(typeof(IEnumerable<Notification>));
            var saved = new[]
            {
                new Notification { UniqueId = "ProductKeyWarning", Title = "Product Key Warning!", Description = "Expires soon", NotificationImportance = NotificationImportance.Critical, ExpirationDateTime = new DateTime(2027, 1, 31, 0, 0, 0, DateTimeKind.Utc), IsDismissed = true, CommandParameter = "x" }
            };

            string json;
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, saved);
                // The bytes are turned into a string and back, so the round trip goes through JSON
                // text, not just the stream.
                json = Encoding.UTF8.GetString(stream.ToArray());
            }

            Notification loaded;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                loaded = ((IEnumerable<Notification>)serializer.ReadObject(stream)).Single();
            }

            Assert.Equal("ProductKeyWarning", loaded.UniqueId);
            Assert.Equal("Product Key Warning!", loaded.Title);
            Assert.Equal("Expires soon", loaded.Description);
            Assert.Equal(NotificationImportance.Critical, loaded.NotificationImportance);
            // The loaded date is converted to UTC before comparing, so the DateTime kind it comes
            // back with does not affect the result.
            Assert.Equal(new DateTime(2027, 1, 31, 0, 0, 0, DateTimeKind.Utc), loaded.ExpirationDateTime.Value.ToUniversalTime());
            Assert.True(loaded.IsDismissed);
            Assert.Equal("x", loaded.CommandParameter);
            // Dismiss was not set before saving, yet the test requires it to exist on the loaded
            // notification.
            Assert.NotNull(loaded.Dismiss);
        }

        [Fact]
        public void TheCommandIsResolvedFromItsAssemblyClassAndPropertyNames()
        {
            // The command is located by the assembly's full name, the class's full name and the
            // property name "OpenAccount".
            var notification = new Notification
            {
                CommandAssemblyName = typeof(NotificationTests).Assembly.FullName,
                CommandClassName = typeof(NotificationTests).FullName,
                CommandPropertyName = "OpenAccount"
            };

            Assert.Same(OpenAccount, notification.Command);
        }
    }
}
