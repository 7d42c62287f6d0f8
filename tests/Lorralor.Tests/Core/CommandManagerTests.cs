using System;
using Lorralor.Core.Services.Commands;
using Xunit;

namespace Lorralor.Tests.Core
{
    public class CommandManagerTests
    {
        class AddCommand : IAdvancedCommand
        {
            public int Total;
            int _last;

            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) { return true; }
            public void Execute(object parameter) { _last = (int)parameter; Total += _last; }
            public bool Undo() { Total -= _last; return true; }
            public bool Redo() { Total += _last; return true; }
        }

        [Fact]
        public void ExecuteThenUndoRunsTheCommandAndItsUndo()
        {
            CommandManager.SetUndoable(true);
            var command = new AddCommand();

            CommandManager.GetInstance.Execute(command, 5);
            Assert.Equal(5, command.Total);

            Assert.True(CommandManager.GetInstance.Undo());
            Assert.Equal(0, command.Total);
        }
    }
}
