/// <summary>
/// Declares two parameterless setup hooks, PreInit and Init, for battle components.
/// </summary>
public interface IBattleComponent
{
    void Init();
    void PreInit();
}
