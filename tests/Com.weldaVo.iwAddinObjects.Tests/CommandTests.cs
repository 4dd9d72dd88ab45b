/*
 * Exercises WAddinBaseCommand through a private subclass whose ExecuteCommand returns whatever the
 * Work delegate gives. One test puts a server under weldaVo.Selected.Server in the context and
 * shows that ConnectionMode follows that entry each time it is read, not a value fixed at
 * Initialize. The other runs the command three times. A zero result ends Completed and raises
 * ExecuteSucceeded, a non-zero result ends Cancelled without it, and an exception is rethrown
 * unchanged, sets Failed and reaches ExecuteFailed.
 */
using System;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.iwCommandUtilities.Tests;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.iwAddinObjects.Tests
{
    /// <summary>
    /// The base of the add-in commands: the connection mode of the server chosen for the command,
    /// and a run that completes, is cancelled or fails, with the listeners told.
    /// </summary>
    public class CommandTests : IClassFixture<WorkServerStandIn>
    {
        private readonly WorkServerStandIn _stand;

        public CommandTests(WorkServerStandIn stand)
        {
            _stand = stand;
        }

        /// <summary>
        /// Work is called from ExecuteCommand, so it must be set before Execute; the first test
        /// never executes and leaves it unset.
        /// </summary>
        private sealed class Command : WAddinBaseCommand
        {
            public Func<int> Work { get; set; }

            protected override int ExecuteCommand() => Work();
        }

        [Fact]
        public void ConnectionModeIsThatOfTheServerChosenForTheCommand()
        {
            var command = new Command();
            var context = new WContextItems();
            // The fixture's server signs in when it is built, so the mode reads online.
            context.Add("weldaVo.Selected.Server", _stand.Server);
            command.Initialize(context);
            Assert.Equal(IWEnumConnectionMode.eOnline, command.ConnectionMode);

            // Swapping the entry after Initialize changes the mode, so the context is consulted on
            // every read.
            context.RemoveByName("weldaVo.Selected.Server");
            context.Add("weldaVo.Selected.Server", new WWeldaVoServer("other", "http://127.0.0.1:9/"));
            Assert.Equal(IWEnumConnectionMode.iwOffline, command.ConnectionMode);
        }

        [Fact]
        public void RunsTellTheirListenersWhetherTheyCompletedOrFailed()
        {
            var command = new Command { Work = () => 0 };
            int succeeded = 0;
            Exception failed = null;
            command.ExecuteSucceeded += (s, e) => succeeded++;
            command.ExecuteFailed += (s, e) => failed = e.Error;
            // The first run goes through the IWAddinBaseInterface3 view and the later ones through
            // the class, and both report the same status.
            IWAddinBaseInterface3 asAddin = command;

            command.Initialize(new WContextItems());
            Assert.Equal(0, asAddin.Execute());
            Assert.Equal(IWCommandExecuteStatus.Completed, asAddin.CommandExecuteStatus);
            Assert.Equal(1, succeeded);

            command.Initialize(new WContextItems());
            command.Work = () => 1;
            // A result of 1 maps to Cancelled and leaves the success count at 1.
            Assert.Equal(1, command.Execute());
            Assert.Equal(IWCommandExecuteStatus.Cancelled, command.CommandExecuteStatus);
            Assert.Equal(1, succeeded);

            var error = new InvalidOperationException("upload refused");
            // The failing run reuses the context from the previous Initialize.
            command.Work = () => throw error;
            Assert.Same(error, Assert.Throws<InvalidOperationException>(() => command.Execute()));
            Assert.Equal(IWCommandExecuteStatus.Failed, command.CommandExecuteStatus);
            Assert.Same(error, failed);
        }
    }
}
