/*
 * Exception that carries the base station involved, so a handler can tell which station failed.
 */
using System;

namespace Mivanix.EslControl {
  public class BaseStationException : Exception {
    public EslBaseStation BaseStation { get; set; }
    public BaseStationException (string message, EslBaseStation BaseStation) : base (message) {
      this.BaseStation = BaseStation;
    }
  }
}
