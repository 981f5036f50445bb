using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

namespace Rewired {
    /// <summary>
    /// Flight Pedals Template
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {

        /// <summary>
        /// Flight Pedals Template Axis: 'Left Pedal'.
        /// </summary>
        IControllerTemplateAxis leftPedal { get; }

        /// <summary>
        /// Flight Pedals Template Axis: 'Right Pedal'.
        /// </summary>
        IControllerTemplateAxis rightPedal { get; }

        /// <summary>
        /// Flight Pedals Template Axis: 'Slide'.
        /// </summary>
        IControllerTemplateAxis slide { get; }
    }
}
