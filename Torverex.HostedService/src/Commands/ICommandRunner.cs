namespace Commands
{
  internal interface ICommandRunner
  {
    void Run(string[] args);

    bool ProcessFrame(E2VYgOKOOviRbyakc3u.Jd3aoVK2KPx2YFq0n2C frame, int offset, uint length);
  }
}
