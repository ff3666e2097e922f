/*
 * Attaches extra properties to passing frames, keyed by each frame's ImageKey. Persistent bags are
 * merged into every matching frame until they are replaced or expire, while volatile bags are
 * merged into the next matching frame and then dropped. Execute first purges expired persistent
 * properties, then injects under _sync unless the queue is over BufferLimit, and hands the frame
 * to the base class in both cases.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR;
using ValriRen.NVR.Utilities;
using System.Collections.Concurrent;


namespace ValriRen.NVR.VideoCapture
{
    public class PropertyInjectorFilter: ImageOperationBase
    {
        private object _sync = new object();

        Dictionary<int, BasicPropertyBag> _persistant = new Dictionary<int, BasicPropertyBag>();
        Dictionary<int, BasicPropertyBag> _volatile = new Dictionary<int, BasicPropertyBag>();

        /// <summary>
        /// One expiry per id: a later expiry for any name on the same id replaces the earlier one,
        /// whose property then no longer expires.
        /// </summary>
        Dictionary<int, Tuple<string, DateTime>> _persistant_expiry = new Dictionary<int, Tuple<string, DateTime>>();

        public PropertyInjectorFilter():base()
        {
            FilterName = "PropertyInjectorFilter";
        }

        //specify persistant until change
        //example of usage could be weather update every 10 minutes
        public void AddPersistant(int id, string name, object data, System.Nullable<DateTime> expiry = null)
        {
            lock (_sync)
            {
                if (!_persistant.ContainsKey(id))
                    _persistant[id] = new BasicPropertyBag();
                
                _persistant[id].Set(name, data);

                if (expiry != null) _AddPersistantExpiry(id, name, expiry.Value); 
            }
        }
        /// <summary>
        /// Applies only to ids that already have a persistent bag; when there are none, nothing is
        /// stored.
        /// </summary>
        public void AddPersistant(string name, object data, System.Nullable<DateTime> expiry = null)
        {
            lock (_sync)
            {
                foreach (var id in _persistant.Keys)
                {
                    _persistant[id].Set(name, data);

                    if (expiry != null) _AddPersistantExpiry(id, name, expiry.Value); 
                }
            }
        }

        private void _AddPersistantExpiry(int id, string name, DateTime expiry)
        {
            // Callers already hold _sync; the lock is re-entrant, so taking it again here does not
            // deadlock.
            lock(_sync)
            {
                _persistant_expiry[id] = new Tuple<string, DateTime>(name, expiry);
            }
        }

        /// <summary>
        /// Expiry entries are removed together with their expired property.
        /// </summary>
        private void _RemoveExpired()
        {
            var to_remove = new List<Tuple<int, string>> { };            
            lock (_sync)
            {
                foreach(var id in _persistant_expiry.Keys)
                {
                    if(_persistant_expiry[id].Item2<=DateTime.Now)
                    {
                        to_remove.Add(new Tuple<int, string>(id, _persistant_expiry[id].Item1));
                    }
                }

                // Removal happens after the scan because changing a dictionary while enumerating
                // its keys throws.
                foreach(var tuple in to_remove)
                {
                    _persistant_expiry.Remove(tuple.Item1);
                    if(_persistant.ContainsKey(tuple.Item1))
                    {
                        _persistant[tuple.Item1].Remove(tuple.Item2);
                    }
                }
            }
        }

        //specify volatile until usage
        //example of usage could be motion detection data that is applied upon encoding next frame
        public void AddVolatile(int id, string name, object data)
        {
            lock (_sync)
            {
                if (!_volatile.ContainsKey(id))
                    _volatile[id] = new BasicPropertyBag();

                _volatile[id].Set(name, data);
            }
        }
        /// <summary>
        /// Like the persistent overload, this reaches only ids that already have a pending volatile
        /// bag.
        /// </summary>
        public void AddVolatile(string name, object data)
        {
            lock (_sync)
            {
                foreach (var id in _volatile.Keys)
                {
                    _volatile[id].Set(name, data);                    
                }
            }
        }
        
        protected override void Execute(ImageData image_data)
        {
            _RemoveExpired();
            // Over the buffer limit the frame is recorded as dropped and gets no properties, but
            // its volatile bag stays for a later frame.
            if (!(_GetQueueCount() > BufferLimit))
            {
                lock (_sync)
                {
                    if (_persistant.ContainsKey(image_data.ImageKey))
                        image_data.Properties.Add(_persistant[image_data.ImageKey]);

                    if (_volatile.ContainsKey(image_data.ImageKey))
                    {
                        image_data.Properties.Add(_volatile[image_data.ImageKey]);
                        // Removing the bag after merging makes volatile data apply to exactly one
                        // frame.
                        _volatile.Remove(image_data.ImageKey);
                    }
                }
            }
            else AddFrameDropped(image_data);

            base.Execute(image_data);            
        }
    }
}
