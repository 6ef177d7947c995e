/*
 * Serves the setup page and renders the steps from Tutorial.GetSetupSteps into the
 * _StepListPartial partial view.
 */
using Mivanix.EslControl;
using Microsoft.AspNetCore.Mvc;

namespace EslCoreWebApplication.Controllers
{
    public class SetupController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

        public IActionResult GetSteps()
        {
            var steps = Tutorial.GetSetupSteps();

            return PartialView("_StepListPartial", steps);
        }
    }
}
