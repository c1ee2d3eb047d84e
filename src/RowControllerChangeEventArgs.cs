/*
 * Carries the details of one row change. The constructor used sets the action and the fields that
 * mean something for it, and every field is read-only afterwards.
 */
using System;

namespace ILOG.Controls.Gantt {

  class RowControllerChangeEventArgs : EventArgs {

    private RowControllerAction _action;
    private int _row;
    private int _count;
    private double _height;

    /// <summary>
    /// Row -1 marks a change that is not tied to any particular row.
    /// </summary>
    public RowControllerChangeEventArgs() {
      _action = RowControllerAction.Reset;
      _row = -1;
    }

    public RowControllerChangeEventArgs(RowControllerAction action) {
      _action = action;
      _row = -1;
    }

    public RowControllerChangeEventArgs(RowControllerAction action, int row) {
      _action = action;
      _row = row;
      // A single row is assumed when no count is given.
      _count = 1;
    }

    public RowControllerChangeEventArgs(RowControllerAction action, int row, int count) {
      _action = action;
      _row = row;
      _count = count;
    }

    public RowControllerChangeEventArgs(int row, double height) {
      _action = RowControllerAction.Resize;
      _row = row;
      _height = height;
    }

    public RowControllerChangeEventArgs(int row) {
      _action = RowControllerAction.Scroll;
      _row = row;
    }

    #region Public Properties

    public int Row {
      get { return _row; }
    }

    public int RowCount {
      get { return _count; }
    }

    public RowControllerAction Action {
      get { return _action; }
    }

    public double Height {
      get { return _height; }
    }

    #endregion Public Properties

  }
}
