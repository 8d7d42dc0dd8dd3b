using System.Collections;
using RalsaRio.Interfaces.Services;


namespace EventModule {
	/// <summary>
	/// Базовый класс механизма событий
	/// </summary>
	public class EventService : IEventService  {
	
		/// <summary>
		/// Synchronized wraps single table operations; SubscribeEvent holds its SyncRoot over the
		/// lookup, the insert and the add, and PublishEvent copies the per-event ArrayList under it.
		/// </summary>
		private Hashtable events = Hashtable.Synchronized(new Hashtable());

		#region IEventService Members

		/// <summary>
		/// Генерация события
		/// </summary>
		/// <param name="eventName">Имя события</param>
		/// <param name="parms">Список параметров</param>
		/// <returns>void</returns>
		public void PublishEvent(string eventName, params object[] parms)
		{
			ArrayList delegates = events[eventName] as ArrayList;
			//если делегатов события не найдено, вероятно, слушателей события нет, поэтому просто выходим
			if( delegates == null ) return;			
			lock( events.SyncRoot ) delegates = (ArrayList)delegates.Clone();

			foreach( EventDelegate del in delegates)
			{
				// Every subscriber receives the same parms array, so a change one callback makes
				// to an element is seen by the callbacks after it.
				del(parms);
			}
		}
   

		/// <summary>
		/// Подписка на события
		/// </summary>
		/// <param name="eventName">имя события</param>
		/// <param name="func">делегат, вызываемы при генерации события</param>
		/// <returns>void</returns>
		
		public void SubscribeEvent(string eventName, EventDelegate func) 
		{
			lock( events.SyncRoot )
			{
				//список делегатов события 
				ArrayList delegates = events[eventName] as ArrayList;

				// Adding the same delegate twice stores it twice, so it runs twice per publish.
				if( delegates == null )
				{
					//если список не был создан, создаем его
					delegates = new ArrayList();
					//и добавляем в хэш-таблицу с событиями
					events[eventName] = delegates;
				}
				//добавляем делегат
				delegates.Add(func);
			}
			
		}
		
		#endregion
	}
}
