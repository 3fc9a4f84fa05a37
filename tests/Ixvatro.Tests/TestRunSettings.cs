// Mono's CodeDom compiler and its Assembly.LoadFrom are not safe to run on several threads at once (the template,
// script project and phase plug-in loading tests all do both), so the test collections run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
