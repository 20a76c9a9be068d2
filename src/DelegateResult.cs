/// <summary>
/// The callback that hands an AsyncOperation its result.
/// </summary>
public delegate void DelegateResult<T>(T data);
