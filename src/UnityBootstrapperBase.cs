using System;
using System.Collections.Generic;
using Caliburn.Micro;
using UnityEngine;

namespace Sydenor
{
    /// <summary>
    /// Builds the app's service container and runs its configurers. Initialize creates the
    /// container, makes IoC resolve from it, runs Configure (where the configurers are added and
    /// each one's Configure runs) and then each configurer's Start; when Unity quits, Quitting
    /// runs each configurer's Quitting.
    /// </summary>
    public abstract class UnityBootstrapperBase
    {
        private readonly List<ContainerConfigurerBase> configurers = new List<ContainerConfigurerBase>();
        private SimpleContainer container;

        public void Initialize()
        {
            if (container != null)
            {
                throw new InvalidOperationException("The bootstrapper is already initialized");
            }

            container = new SimpleContainer();
            container.Instance(container);

            IoC.GetInstance = container.GetInstance;

            Configure(container);

            foreach (var configurer in configurers)
            {
                configurer.Start(container);
            }

            Application.quitting += OnApplicationQuitting;
        }

        /// <summary>
        /// Adds a configurer; the ones added so far have their Configure run by the base Configure.
        /// </summary>
        protected void AddConfigurer(ContainerConfigurerBase configurer)
        {
            configurers.Add(configurer);
        }

        /// <summary>
        /// Runs Configure of every added configurer, in the order they were added. Overrides add
        /// their configurers, then call this.
        /// </summary>
        public virtual void Configure(SimpleContainer container)
        {
            foreach (var configurer in configurers)
            {
                configurer.Configure(container);
            }
        }

        /// <summary>
        /// Runs Quitting of every added configurer, last added first.
        /// </summary>
        public virtual void Quitting(SimpleContainer container)
        {
            for (int i = configurers.Count - 1; i >= 0; i--)
            {
                configurers[i].Quitting(container);
            }
        }

        private void OnApplicationQuitting()
        {
            Application.quitting -= OnApplicationQuitting;
            Quitting(container);
        }
    }
}
