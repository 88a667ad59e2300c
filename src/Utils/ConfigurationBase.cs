using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CommonResource.Utils
{
    public abstract class ConfigurationBase : ViewModelBase
    {
        protected abstract string FileName { get; }
        /// <summary>
        /// Every real change to a property schedules a save 200 ms later.
        /// </summary>
        protected override bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            var ret = base.Set(ref field, value, propertyName);
            if (ret)
                ScheduleSaving(200);
            return ret;
        }

        /// <summary>
        /// Any load failure, such as a missing or malformed file, is ignored and leaves the
        /// defaults.
        /// </summary>
        public void Load()
        {
            try
            {
                LoadInternal();
            }
            catch
            {
            }
        }

        protected virtual void LoadInternal() => JsonConvert.PopulateObject(File.ReadAllText(FileName), this);


        private DateTime _saveTime;
        private Task _saveTask;
        /// <summary>
        /// Throttled save: each call pushes the deadline back, and only one background task exists
        /// at a time. Write failures are retried with no limit, a throttle period apart.
        /// </summary>
        public Task ScheduleSaving(int throttle)
        {
            lock (this)
            {
                _saveTime = DateTime.Now.AddMilliseconds(throttle);
                _saveTask = _saveTask ?? Task.Run(async () =>
                {
                    DateTime saveTime;
                    while (true)
                    {
                        // Reread every loop, so calls made while this task waits postpone the
                        // write.
                        var delay = (int)(_saveTime - DateTime.Now).TotalMilliseconds;
                        if (delay > 0)
                            await Task.Delay(delay);
                        saveTime = _saveTime;
                        try
                        {
                            File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Formatting.Indented));
                            break;
                        }
                        catch
                        {
                            await Task.Delay(throttle);
                            continue;
                        }
                    }
                    lock (this)
                    {
                        _saveTask = null;
                        // A call made during the write moved the deadline but found this task
                        // running: its change is saved by a new one.
                        if (_saveTime != saveTime)
                            ScheduleSaving(throttle);
                    }
                });
                return _saveTask;
            }
        }

    }
}
