// Stand-in for HelixToolkit.Wpf's RectangleSelectionCommand and its event arguments (package not served): a drag on the viewport selects the models under the rectangle.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class ManipulationEventArgs : EventArgs
    {
        public ManipulationEventArgs(Point currentPosition)
        {
            CurrentPosition = currentPosition;
        }

        public Point CurrentPosition { get; }
    }

    public class ModelsSelectedEventArgs : EventArgs
    {
        public ModelsSelectedEventArgs(IList<Model3D> selected)
        {
            SelectedModels = selected;
        }

        public IList<Model3D> SelectedModels { get; }
    }

    public class ModelsSelectedByRectangleEventArgs : ModelsSelectedEventArgs
    {
        public ModelsSelectedByRectangleEventArgs(IList<Model3D> selected, Rect rectangle) : base(selected)
        {
            Rectangle = rectangle;
        }

        public Rect Rectangle { get; }
    }

    public class VisualsSelectedEventArgs : EventArgs
    {
        public VisualsSelectedEventArgs(IList<Visual3D> selected)
        {
            SelectedVisuals = selected;
        }

        public IList<Visual3D> SelectedVisuals { get; }
    }

    /// <summary>
    /// Executed on a mouse press in the viewport: follows the mouse until it is released, calling
    /// Delta on each move and on release, then raises the selection events for the rectangle from
    /// the press point to the release point.
    /// </summary>
    public class RectangleSelectionCommand : ICommand
    {
        private readonly EventHandler<ModelsSelectedEventArgs> modelsSelected;
        private readonly EventHandler<VisualsSelectedEventArgs> visualsSelected;

        public RectangleSelectionCommand(Viewport3D viewport, EventHandler<ModelsSelectedEventArgs> modelsSelectedEventHandler)
            : this(viewport, modelsSelectedEventHandler, null) { }

        public RectangleSelectionCommand(Viewport3D viewport, EventHandler<VisualsSelectedEventArgs> visualsSelectedEventHandler)
            : this(viewport, null, visualsSelectedEventHandler) { }

        public RectangleSelectionCommand(Viewport3D viewport, EventHandler<ModelsSelectedEventArgs> modelsSelectedEventHandler,
            EventHandler<VisualsSelectedEventArgs> visualsSelectedEventHandler)
        {
            Viewport = viewport;
            modelsSelected = modelsSelectedEventHandler;
            visualsSelected = visualsSelectedEventHandler;
        }

        public Viewport3D Viewport { get; }

        public SelectionHitMode SelectionHitMode { get; set; } = SelectionHitMode.Touch;

        protected Point MouseDownPoint { get; private set; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            MouseDownPoint = Mouse.GetPosition(Viewport);
            Viewport.MouseMove += OnMouseMove;
            Viewport.MouseLeftButtonUp += OnMouseUp;
            Viewport.CaptureMouse();
        }

        /// <summary>
        /// Empty in this stub, so nothing is drawn while the mouse moves. HelixToolkit's command
        /// shows the selection rectangle as an adorner during the drag.
        /// </summary>
        protected virtual void Delta(ManipulationEventArgs e)
        {
        }

        protected virtual void Completed(ManipulationEventArgs e)
        {
            var rectangle = new Rect(MouseDownPoint, e.CurrentPosition);
            var hits = Viewport3DHelper.FindHits(Viewport, rectangle, SelectionHitMode).ToList();
            modelsSelected?.Invoke(this, new ModelsSelectedByRectangleEventArgs(hits.Select(h => h.Model).ToList(), rectangle));
            visualsSelected?.Invoke(this, new VisualsSelectedEventArgs(hits.Select(h => h.Visual).Distinct().ToList()));
        }

        private void OnMouseMove(object sender, MouseEventArgs e) => Delta(new ManipulationEventArgs(e.GetPosition(Viewport)));

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            Viewport.MouseMove -= OnMouseMove;
            Viewport.MouseLeftButtonUp -= OnMouseUp;
            Viewport.ReleaseMouseCapture();
            var args = new ManipulationEventArgs(e.GetPosition(Viewport));
            Delta(args);
            Completed(args);
        }
    }
}
