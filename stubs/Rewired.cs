// A plain stand-in for Rewired, written from CheepSave's calls. It is not Rewired: a player's actions
// and axes, and its joysticks with a gamepad template, are what the host presses and sets.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Player
    {
        private readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();
        private readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public ControllerHelper controllers { get; } = new ControllerHelper();

        public bool GetButtonDown(string actionName) => downFrame.TryGetValue(actionName, out int f) && f == Time.frameCount;
        public float GetAxis(string actionName) => axes.TryGetValue(actionName, out float v) ? v : 0f;

        // Host: the action is down on the next frame; an axis holds until set again.
        public void Press(string actionName) => downFrame[actionName] = Time.frameCount + 1;
        public void SetAxis(string actionName, float value) => axes[actionName] = value;

        public class ControllerHelper
        {
            private readonly List<Joystick> joysticks = new List<Joystick>();
            public IList<Joystick> Joysticks => joysticks;
            public int joystickCount => joysticks.Count;
            public Controller lastActive;

            public Controller GetLastActiveController(ControllerType type) => type == ControllerType.Joystick ? lastActive as Joystick : null;
            public void AddJoystick(Joystick j) => joysticks.Add(j);   // host
        }
    }

    public class Controller
    {
        public string name { get; }
        protected Controller(string name) { this.name = name; }
        public virtual T GetTemplate<T>() where T : class, IControllerTemplate => null;
    }

    // A pad: its elements are pressed by id (0 A, 1 B, 2 X, 3 Y); its template's top button is Y.
    public class Joystick : Controller, IGamepadTemplate
    {
        public const int ElementY = 3;
        private readonly Dictionary<int, int> downFrame = new Dictionary<int, int>();

        public Joystick(string name) : base(name) { }

        public void Press(int elementId) => downFrame[elementId] = Time.frameCount + 1;   // host
        public override T GetTemplate<T>() => this as T;
        public IControllerTemplateButton actionTopRow2 => new TemplateButton(this, ElementY);

        private sealed class TemplateButton : IControllerTemplateButton, IControllerTemplateButtonSource
        {
            private readonly Joystick pad;
            private readonly int element;
            public TemplateButton(Joystick pad, int element) { this.pad = pad; this.element = element; }
            public bool justPressed => pad.downFrame.TryGetValue(element, out int f) && f == Time.frameCount;
            public IControllerTemplateButtonSource source => this;
            public ControllerTemplateElementTarget target => new ControllerTemplateElementTarget { hasTarget = true, elementIdentifierId = element };
        }
    }

    public interface IControllerTemplate { }
    public interface IGamepadTemplate : IControllerTemplate { IControllerTemplateButton actionTopRow2 { get; } }
    public interface IControllerTemplateButton { bool justPressed { get; } IControllerTemplateButtonSource source { get; } }
    public interface IControllerTemplateButtonSource { ControllerTemplateElementTarget target { get; } }

    public struct ControllerTemplateElementTarget
    {
        public bool hasTarget;
        public int elementIdentifierId;
    }
}
