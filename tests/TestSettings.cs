// The tests create Windows Forms controls and change shared settings (cultures, files): they run one
// at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
