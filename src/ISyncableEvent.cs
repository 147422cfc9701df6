/// <summary> 「イベント対象」かつ「同期実行可能」であることを明示するためのヘッダ </summary>
public interface ISyncableEvent { }

public static class ISyncableEventExt {
    /// <summary> ISyncableEvent実装クラスであれば同期的に実行する． </summary>
    public static void ExecuteSync(this ISyncableEvent ev) {
        // Calls Execute without iterating the returned enumerator, so only work done inside the
        // call itself takes effect.
        if (ev is EventCmd cmd) {
            cmd.Execute();
        }
    }
}
