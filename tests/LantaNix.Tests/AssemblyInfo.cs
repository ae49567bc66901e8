// The add-in and the Revit stand-in keep static state (context, account, ribbon, updaters, dialogs, files beside the
// add-in), so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
