using System.Collections;
using RalsaRio.Interfaces.Services;


namespace EventModule {
	/// <summary>
	/// Базовый класс механизма событий
	/// </summary>
	public class EventService : IEventService  {
	
		/// <summary>
		/// Synchronized wraps only single table operations; the lookup-then-insert in
		/// SubscribeEvent is two separate calls, and the per-event ArrayList itself is not
		/// synchronized.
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


			// Subscribing during this loop changes the ArrayList and makes the enumerator throw
			// InvalidOperationException.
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
		
		#endregion
	}
}
