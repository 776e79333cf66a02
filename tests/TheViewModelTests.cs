/*
 * Unit tests for TheViewModel's two commands: OK copies the entered user, feature, namespace and
 * default value into Model and then invokes CloseAction, while Cancel invokes CloseAction without
 * copying anything.
 */
using SkyscraperClientHost.Model;
using SkyscraperClientHost.ViewModel;
using Xunit;

namespace SkyscraperClientHost.Tests
{
    public class TheViewModelTests
    {
        [Theory]
        [InlineData(DefaultValueType.Enabled, DefaultValueTypeModel.Enabled)]
        [InlineData(DefaultValueType.Disabled, DefaultValueTypeModel.Disabled)]
        public void OKCopiesTheInputsAndCloses(DefaultValueType defaultValue, DefaultValueTypeModel expected)
        {
            bool closed = false;
            // The closed flag records whether the command invoked CloseAction.
            var viewModel = new TheViewModel { CloseAction = () => closed = true, UserId = "user1", FeatureName = "feature", NamespaceName = "namespace", DefaultValue = defaultValue };

            viewModel.OK.Execute(null);

            Assert.True(closed);
            Assert.Equal(new[] { "user1", "feature", "namespace" }, new[] { viewModel.Model.UserId, viewModel.Model.FeatureName, viewModel.Model.NamespaceName });
            // Each view enum value maps to the model enum member of the same name, as the two
            // InlineData rows check.
            Assert.Equal(expected, viewModel.Model.DefaultValue);
        }

        [Fact]
        public void CancelClosesAndLeavesTheModelUntouched()
        {
            bool closed = false;
            // UserId is set before Cancel so that the null check below shows Cancel does not copy
            // it into Model.
            var viewModel = new TheViewModel { CloseAction = () => closed = true, UserId = "user1" };

            viewModel.Cancel.Execute(null);

            Assert.True(closed);
            Assert.Null(viewModel.Model.UserId);
            Assert.Null(viewModel.Model.FeatureName);
            Assert.Equal(DefaultValueTypeModel.Enabled, viewModel.Model.DefaultValue);
        }
    }
}
