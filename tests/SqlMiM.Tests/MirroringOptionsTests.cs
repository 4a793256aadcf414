/*
 * Drives the mirroring options ViewModel through its chain on the local machine ("."): first the
 * categories, then the instances of the chosen category, then the counters of the chosen instance.
 * Each Select command can only execute once the step before it holds a value, and choosing another
 * category drops the instance list. The categories are the machine's own performance counter
 * categories, so the test picks them by whether they have instances, never by name.
 */
using System.Linq;
using MirroringViewModel = SqlMiM.SqlMirroring.Options.ViewModel;
using Xunit;

namespace SqlMiM.Tests
{
    public class MirroringOptionsTests
    {
        [Fact]
        public void The_mirror_chain_goes_from_this_machine_down_to_counters()
        {
            MirroringViewModel viewModel = new MirroringViewModel() { MirrorMachineName = "." };
            Assert.True(viewModel.SelectMirrorCategoriesCommand.CanExecute(null));
            // No category is chosen yet, so instances cannot be asked for.
            Assert.False(viewModel.SelectMirrorInstancesCommand.CanExecute(null));

            viewModel.SelectMirrorCategoriesCommand.Execute(null);
            Assert.NotEmpty(viewModel.MirrorCategories);

            // The first category that has instances.
            viewModel.MirrorCategory = viewModel.MirrorCategories.First(c => c.GetInstanceNames().Length > 0);
            viewModel.SelectMirrorInstancesCommand.Execute(null);
            // Instances are listed but none is chosen, so counters are still blocked.
            Assert.False(viewModel.SelectMirrorCountersCommand.CanExecute(null));
            viewModel.MirrorInstance = viewModel.MirrorInstances.First();

            viewModel.SelectMirrorCountersCommand.Execute(null);

            Assert.NotEmpty(viewModel.MirrorCounters);
            // Every counter returned belongs to the chosen category.
            Assert.All(viewModel.MirrorCounters, c => Assert.Equal(viewModel.MirrorCategory.CategoryName, c.CategoryName));

            // Another category: the instance picked for the first one is gone with its list.
            string instance = viewModel.MirrorInstance;
            // The new category does not hold the previous instance, so the earlier choice cannot
            // be valid for it.
            viewModel.MirrorCategory = viewModel.MirrorCategories.Last(c => c.GetInstanceNames().Length > 0 && !c.GetInstanceNames().Contains(instance));
            Assert.Null(viewModel.MirrorInstances);
            Assert.False(viewModel.SelectMirrorCountersCommand.CanExecute(null));
        }

        [Fact]
        public void The_principal_list_is_null_when_no_category_names_database()
        {
            MirroringViewModel viewModel = new MirroringViewModel() { PrincipalMachineName = "." };

            viewModel.SelectPrincipalCategoriesCommand.Execute(null);

            // On a machine where no category names a database, the principal list stays null
            // rather than empty.
            Assert.Null(viewModel.PrincipalCategories);
        }
    }
}
