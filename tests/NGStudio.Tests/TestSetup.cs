using Xunit;

// The framework's services are process-wide (PublicInterface, the command registry and the
// sequence manager), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
