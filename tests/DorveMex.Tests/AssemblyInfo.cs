using Xunit;

// 各测试类共用静态的设置与替身端口，逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]
