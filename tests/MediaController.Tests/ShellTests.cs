using System;
using MediaController.ViewModels;
using Xunit;

namespace MediaController.Tests
{
    public class ShellTests
    {
        // App's handler passes every UI-thread exception to MainViewModel.SetError, which shows it
        // through an ErrorViewModel made from it.
        [Fact]
        public void ErrorViewModelShowsTheMessageOfItsException()
        {
            Assert.Equal("The renderer went away.", new ErrorViewModel(new InvalidOperationException("The renderer went away.")).Message);
            Assert.Equal(string.Empty, new ErrorViewModel(null).Message);
        }
    }
}
