namespace VelsaVan
{
    /// <summary>
    /// Progress callbacks a data store invokes on its owner form while it reads or writes.
    /// </summary>
    public delegate void DelegatePrepProgBar(long max);
    public delegate void DelegatePrepProgBarStep(int max, int step);
    public delegate void DelegateSetProgBar(long value);
    public delegate void DelegateHideProgBar();
    public delegate void DelegateIncrementProgBar();
}
