namespace GPUSwitchDialog
{
    /// <summary>
    /// One row of the process list: an app that is using the GPU, with its CPU share and memory.
    /// </summary>
    public class ProcessItem
    {
        public string IconPath { get; }
        public string AppName { get; }
        public string ExeName { get; }
        public string CPU { get; }
        public string Memory { get; }

        public ProcessItem(string iconPath, string appName, string exeName, string cpu, string memory)
        {
            IconPath = iconPath;
            AppName = appName;
            ExeName = exeName;
            CPU = cpu;
            Memory = memory;
        }
    }
}
