/*
 * Broadcasts setting-name changes to registered listeners held only by weak references, dropping
 * collected or destroyed ones before each broadcast.
 */
using System.Collections.Generic;

class SystemSaveEventDispatcher : SingletonBehaviour<SystemSaveEventDispatcher>
{
	private List<System.WeakReference<ISystemSaveDataListener>> listeners = new List<System.WeakReference<ISystemSaveDataListener>>();

	public void RegisterListener( ISystemSaveDataListener listener )
	{
		// 重複登録（同じインスタンスを複数登録したら、返事は複数覚悟してね）を防止する
		if( listeners.Exists( m => { ISystemSaveDataListener l; return m.TryGetTarget( out l ) && l.Equals( listener ); } ) )
		{
			return;
		}

		// MonoBehaviour由来のクラスを前提に、外からはReferenceで管理する
		listeners.Add( new System.WeakReference<ISystemSaveDataListener>( listener ) );
	}

	public void UnregisterListener( ISystemSaveDataListener listener )
	{
		listeners.RemoveAll( m => { ISystemSaveDataListener l; return m.TryGetTarget( out l ) && l.Equals( listener ); } );
	}

	public void CleanListeners()
	{
		// The cast is needed because only UnityEngine.Object's == reports a destroyed object as
		// null; a plain interface null check would miss it.
		listeners.RemoveAll( m => { ISystemSaveDataListener l; return !m.TryGetTarget( out l ) || l == null || ( l is UnityEngine.Object && (UnityEngine.Object)l == null ); } );
	}

	public void DispatchChanged( string name )
	{
		CleanListeners();

		// Live listeners are called in registration order.
		foreach( var m in listeners )
		{
			ISystemSaveDataListener l;
			if( m.TryGetTarget( out l ) && l != null )
			{
				l.OnChanged( name );
			}
		}
	}
}
