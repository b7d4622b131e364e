/*
 * Keeps the navigation and scoring state of a test guide held as an XML element, whose question
 * children carry 0/1 flag attributes (looked, marked, current, answered, skipped) and whose own
 * children are scorable points. Counting and selection methods read those flags to decide whether
 * navigation can go on and which question id comes next, ordering candidates by displayOrder. A
 * chosen question is reset and made current through OnResetQuestion. SetAction is the shared
 * writer for question flags; its MakeCurrent case clears current on every guide child first, so
 * afterwards at most one child is current. Grading turns a caller-supplied object array into
 * per-point isCorrect values and the question's obtained and correct totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Common.Global;
using RALBETO.Client.ObviVan.Presentation.Messages;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.ObviVan.BusinessLogic.Models
{
    /// <summary>
    /// Wraps one guide element; every public method reads or changes attributes on that same
    /// element in place.
    /// </summary>
    public class TestGuideHelper
    {
        /// <summary>
        /// Result of the most recent IsNavigable or IsProjectNavigable call; each of those sets it
        /// to false before deciding.
        /// </summary>
        private bool _isNavigable;

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="guide"> Assigns test guide element. </param>
        public TestGuideHelper(ref XElement guide)
        {
            Guide = guide;
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="guide"> Assigns test guide element. </param>
        public TestGuideHelper(XElement guide)
        {
            Guide = guide;
        }

        /// <summary>
        ///     Gets or sets the TestGuide.
        /// </summary>
        public XElement Guide { get; set; }

        #region ScoringManager logics

        /// <summary>
        ///     Check and selects current question by id.
        /// </summary>
        /// <param name="id">QuestionId to find and select.</param>
        public void CheckCurrentById(int id)
        {
            // A question is selected here only when no question is current yet; for example, if
            // question 5 is current, CheckCurrentById(7) changes nothing.
            var currentCount = Guide.Elements("question")
                .Count(cur => cur.Attribute("current").GetValue<int>() == 1);
            // Has no current question
            if (currentCount == 0)
            {
                var question = Guide.Elements("question").FirstOrDefault(q => q.Attribute("id").GetValue<int>() == id);
                if (question != null)
                {
                    // Revived runs first so results of unlocked points and the obtained/correct
                    // totals are cleared before the question becomes the single current one.
                    SetAction(EQuestionAction.Revived, ref question, true);
                    SetAction(EQuestionAction.MakeCurrent, ref question, true);
                }
            }
        }

        /// <summary>
        /// A point counts as locked only when both lck and isCorrect are "1"; locked points keep
        /// their result through Revived and GradeIt. A point with no attributes is never locked.
        /// </summary>
        private bool CheckLocked(XElement point)
        {
			if (!point.HasAttributes) return false;

            string lck = point.Attribute("lck").GetValue();
            // A null lck is treated as "0", which makes the point unlocked.
            if (lck == null)
            {
                lck = "0";
            }
            string isCorrect = point.Attribute("isCorrect").GetValue() ?? "0";
            return lck == "1" && isCorrect == "1";
        }

        /// <summary>
        ///     Checks the navigation.
        /// </summary>
        /// <returns> </returns>
        public void CheckNavigation(ref int questionId)
        {
            if (Guide == null)
                return;

            int notToSeeCount = CountItems(ENavigationCount.NotToSee);
            int toSeeCount = CountItems(ENavigationCount.ToSee);
            int questionsCount = CountItems(ENavigationCount.AllQuestions);
            int currentCount = CountItems(ENavigationCount.Current);
            questionId = 0;

            try
            {
                // If there's no unseen question and no current question, so need to start over
                if (notToSeeCount == 0 & questionsCount == toSeeCount & currentCount == 0)
                {
                    XElement q = Guide.Elements(XName.Get("question")).FirstOrDefault();
                    if (q != null)
                        questionId = q.Attribute("id").GetValue<int>();
                }
                else if (currentCount == 0 && ClientSettings.Instance.IsValidationTool)
                {
                    XElement q = Guide.Elements(XName.Get("question")).FirstOrDefault();
                    if (q != null)
                        questionId = q.Attribute("id").GetValue<int>();
                }
            }
            catch (Exception)
            {
                // Any failure while reading attributes leaves questionId at 0, so no question is
                // reset below.
                questionId = 0;
            }

            // If there's a QuestionId, Checks if the question is ok to navigate
            if (questionId > 0)
                OnResetQuestion(questionId, true);
        }

        /// <summary>
        ///     Returns required question / items count from the GuideTest..
        /// </summary>
        /// <param name="countMode"> Defines what type of questions needs to be returned as count..</param>
        /// <returns> count of question.</returns>
        public int CountItems(ENavigationCount countMode)
        {
            // Every mode counts only "question" children; an unlisted mode or any exception gives
            // 0, so 0 may mean either none or a read failure.
            try
            {
                switch (countMode)
                {
                    case ENavigationCount.NotToSee:
                        // Questions neither looked at nor marked; marked questions are excluded
                        // even if never looked at.
                        return Guide.Elements("question")
                            .Count(
                                q =>
                                    q.Attribute("looked").GetValue<int>() == 0 &&
                                    q.Attribute("marked").GetValue<int>() == 0);
                    case ENavigationCount.ToSeeLater:
                        // ToSeeLater and ToSee overlap: a question that is both marked and looked
                        // is counted in each.
                        return Guide.Elements("question").Count(q => q.Attribute("marked").GetValue<int>() == 1);
                    case ENavigationCount.ToSee:
                        return Guide.Elements("question").Count(q => q.Attribute("looked").GetValue<int>() == 1);
                    case ENavigationCount.AllQuestions:
                        return Guide.Elements("question").Count();
                    case ENavigationCount.Current:
                        return Guide.Elements("question").Count(q => q.Attribute("current").GetValue<int>() == 1);
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// Adds the attribute or overwrites its value, but does nothing at all when the element has
        /// no attributes.
        /// </summary>
        private void EnsureAttribute(ref XElement xQuestion, string name, string value)
        {
			if (!xQuestion.HasAttributes) return;

            if (xQuestion.Attribute(name) == null)
                xQuestion.Add(new XAttribute(name, value));
            else
                xQuestion.Attribute(name).SetValue(value);

        }

        /// <summary>
        /// Returns whatever id SelectItemId picks for the mode, or 0 when it finds none or fails.
        /// </summary>
        public int GetCurrentQuestionId(ENavigationMode naviMode)
        {
            return SelectItemId(naviMode);
        }

        /// <summary>
        ///     Grade q element.
        /// </summary>
        /// <param name="xQuestion">QuestionElement to grade.</param>
        /// <param name="pointsScored">Object which contains points to score, object[] array...</param>
        private void GradeIt(ref XElement xQuestion, Object pointsScored)
        {
            // A null score object leaves every point and total unchanged.
            if (pointsScored == null)
                return;

            // The score object must be an object array with one entry per point in element order;
            // anything else makes this cast throw.
            Object[] scores = (Object[]) pointsScored;

            // Count the points of the question.
            int pointCount = xQuestion.Elements().Count();

            // Points are all child elements of the question, whatever their names.
            if (pointCount != scores.Length)
            {
                // In the validation tool a count mismatch stops grading with an exception;
                // elsewhere a dialog naming the question id is shown and grading goes on.
                if (ClientSettings.Instance.IsValidationTool)
                    throw new Exception("The Question will not be scored because the Points don't match with the Instructions");
                var messageBox = new GMessageBoxPoints { BoundCode = xQuestion.Attribute("id").Value };
                messageBox.ShowDialog();
                messageBox.Topmost = true;
                messageBox.Activate();
                System.Threading.Thread.Sleep(1000);
                messageBox.Topmost = false;
            }

            // pCount advances for locked points too, so score entries stay matched to points by
            // position even when a point is skipped.
            int pCount = 0;

            // Update points boolean only
            foreach (XElement point in xQuestion.Elements())
            {
                if (!CheckLocked(point))
                {
                    bool isCorrect;
                    try
                    {
                        // Example: scores {"1", "true", "x"} give true, true (bool.Parse) and
                        // false (the FormatException is caught). Fewer scores than points also
                        // land in the catch, so the extra points become incorrect; extra scores
                        // are ignored.
                        switch (scores[pCount].ToString())
                        {
                            case "1":
                                {
                                    isCorrect = true;
                                    break;
                                }
                            case "0":
                                {
                                    isCorrect = false;
                                    break;
                                }
                            default:
                                {
                                    isCorrect = bool.Parse(scores[pCount].ToString());
                                    break;
                                }
                        }
                    }
                    catch (Exception)
                    {
                        isCorrect = false;
                    }

                    try
                    {
                        // A point without an isCorrect attribute is left as it is, because the
                        // failing call is caught.
                        point.Attribute("isCorrect").SetValue(isCorrect ? "1" : "0");
                    }
                    catch (Exception)
                    {
                    }
                }
                pCount++;
            }

            // check if earn all points
            int pointsEarned = xQuestion.Elements().Count(p => p.Attribute("isCorrect").GetValue<int>() == 1);
            // The question is correct only when every point, locked or not, holds isCorrect 1; for
            // example 2 of 3 gives obtained "2" and correct "0".
            bool isQuestionCorrect = pointsEarned == pointCount;

            // Update points earned and correct elements
            xQuestion.Attribute("obtained").SetValue(Convert.ToString(pointsEarned));
            xQuestion.Attribute("correct").SetValue(isQuestionCorrect ? "1" : "0");
        }

        /// <summary>
        ///     Checks if Question items are Navigable.
        /// </summary>
        /// <param name="questionId"> Used as out parameter which has the QID to be navigated..</param>
        /// <returns> returns true if the question is able to navigate.</returns>
        public bool IsNavigable(ref int questionId, ref bool isNew, ref bool isFirstTime, ENavigationMode naviMode)
        {
            // isNew and isFirstTime are not read or written here; questionId is both the result
            // and, for unlisted modes, left unchanged.
            _isNavigable = false;

            if (Guide == null)
                return _isNavigable;

            int toSeeNotCount = CountItems(ENavigationCount.NotToSee);
            int toSeeLaterCount = CountItems(ENavigationCount.ToSeeLater);
            int toSeeCount = CountItems(ENavigationCount.ToSee);
            int questionsCount = CountItems(ENavigationCount.AllQuestions);

            // If there's no TO SEE questions, No Marked questions and looks like all questions has been seen, so need to start over
            if ((toSeeNotCount == 0 & toSeeLaterCount == 0 & questionsCount == toSeeCount))
            {
                questionId = 0;
                _isNavigable = false;
                return _isNavigable;
            }
            if (naviMode == ENavigationMode.NaviToSeeLater)
            {
                // NaviToSeeLater only takes marked questions that are neither current nor looked,
                // the lowest displayOrder first.
                questionId = SelectItemId(ENavigationMode.ToSeeLater);
                if (questionId > 0)
                    _isNavigable = true;
            }
            else if (naviMode == ENavigationMode.NaviMode)
            {
                questionId = SelectItemId(ENavigationMode.NaviMode);
                if (questionId > 0)
                    _isNavigable = true;
            }

            // A positive id is unmarked, unskipped, revived and made current; any other mode or a
            // 0 id returns false.
            if (_isNavigable & questionId > 0)
                OnResetQuestion(questionId);
            else
                _isNavigable = false;
            return _isNavigable;
        }


        /// <summary>
        ///     Checks if Question items are Navigable.
        ///     Check if Mark count is > 0 or Most or All Question have been seen.
        /// </summary>
        /// <returns> returns true if the question is able to navigate.</returns>
        public bool IsNavigable()
        {
            // Uses the same exhaustion test as the overload above, but reads attributes directly,
            // so read errors are not caught, and the guide is not changed.
            _isNavigable = false;

            if (Guide == null)
                return _isNavigable;

            int toSeeNot = Guide.Elements("question")
                .Count(
                    q =>
                        q.Attribute("looked").GetValue<int>() == 0 &&
                        q.Attribute("marked").GetValue<int>() == 0);
            int toSeeLater = Guide.Elements("question").Count(q => q.Attribute("marked").GetValue<int>() == 1);
            int toSeeMarked = Guide.Elements("question").Count(q => q.Attribute("looked").GetValue<int>() == 1);
            int questionsCount = Guide.Elements("question").Count();

            // If there's no TO SEE questions, No Marked questions and looks like all questions has been seen, so need to start over
            if (toSeeNot == 0 && toSeeLater == 0 && questionsCount == toSeeMarked)
            {
                _isNavigable = false;
            }
            else
                _isNavigable = true;

            return _isNavigable;
        }

        /// <summary>
        ///     Checks if Question items are Navigable.
        /// </summary>
        /// <returns> returns true if the question is able to navigate.</returns>
        public bool IsNavigable(int toseeCount, int markedCount)
        {
            // Unlike the other overloads, the unseen and marked counts come from the caller; only
            // the looked count and total are read from the guide.
            _isNavigable = false;

            if (Guide == null)
                return _isNavigable;

            int toSeeMarked = Guide.Elements("question").Count(q => q.Attribute("looked").GetValue<int>() == 1);
            int questionsCount = Guide.Elements("question").Count();

            // If there's no TO SEE/MARKED questions and looks like all questions has been seen, so end
            if (toseeCount == 0 && markedCount == 0 && questionsCount == toSeeMarked)
            {
                return _isNavigable = false;
            }
            return _isNavigable = true;
        }


        /// <summary>
        /// Picks the question whose displayOrder is 1, no matter what its flags are.
        /// </summary>
        public bool IsProjectNavigable(ref int questionId)
        {
            _isNavigable = false;

            if (Guide == null)
                return false;

            XElement question = Guide.Elements("question").FirstOrDefault(e => e.Attribute("displayOrder").GetValue<int>() == 1);
            if (question != null)
                questionId = question.Attribute("id").GetValue<int>();
            // When no question has displayOrder 1, questionId keeps the value passed in, so a
            // positive incoming id still leads to a reset attempt and a true result.
            if (questionId > 0)
            {
                _isNavigable = true;
                OnResetQuestion(questionId);
            }
            else
                _isNavigable = false;

            return _isNavigable;
        }

        /// <summary>
        /// Only writes answered as 0 or 1; looked, marked and current are untouched.
        /// </summary>
        private void OnBackward(ref XElement xQuestion, bool value)
        {
            if (xQuestion == null)
                return;

            xQuestion.SetAttributeValue("answered", Convert.ToInt32(value));
        }

        /// <summary>
        /// Marks the question answered, grades it, then clears current on every child, so after a
        /// forward step no question is current until another is selected.
        /// </summary>
        private void OnForward(ref XElement xQuestion, Object pointsScored)
        {
            SetAction(EQuestionAction.Solved, ref xQuestion, true);
            SetAction(EQuestionAction.Evaluated, ref xQuestion, false, pointsScored);
            SetAction(EQuestionAction.MakeCurrent, ref xQuestion, false);
        }

        /// <summary>
        /// With renew the question also loses looked and answered; in both cases it is unskipped,
        /// unmarked and revived, and MakeCurrent comes last so it ends as the only current
        /// question.
        /// </summary>
        private void OnResetQuestion(int questionId, bool renew = false)
        {
            XElement target = Guide.Elements("question").FirstOrDefault(q => q.Attribute("id").GetValue<int>() == questionId);
            if (target == null)
                return;
            if (renew)
            {
                // Mark it as to be seen, before resetting it to be renavigated.
                SetAction(EQuestionAction.StartUs, ref target, false);
                SetAction(EQuestionAction.Solved, ref target, false);
            }
            // Make it navigable
            SetAction(EQuestionAction.Skipped, ref target, false);
            SetAction(EQuestionAction.Marked, ref target, false);
            SetAction(EQuestionAction.Revived, ref target, false);
            SetAction(EQuestionAction.MakeCurrent, ref target, true);
        }

        /// <summary>
        ///     Sets question as not answered. That makes all questions to be a free to navigate.
        /// </summary>
        public void ResetQuestion(int id, bool single = true)
        {
            // An unknown id leaves the guide unchanged.
            XElement iQuestion = Guide.Elements("question")
                .FirstOrDefault(q => q.Attribute("id").GetValue<int>() == id);
            if (iQuestion == null)
                return;
            // Clears skipped, answered and looked, and revives the points, whatever single is.
            SetAction(EQuestionAction.Skipped, ref iQuestion, false);
            SetAction(EQuestionAction.StartUs, ref iQuestion, false);
            SetAction(EQuestionAction.Revived, ref iQuestion, false);

            // if Single Item lock check only
            if (single)
            {
                // Single reset: the question is unmarked and becomes the only current question.
                SetAction(EQuestionAction.Marked, ref iQuestion, false);
                SetAction(EQuestionAction.MakeCurrent, ref iQuestion, true);
            }
            else
            {
                // Batch reset: the question is marked for later instead and current is left as it
                // is.
                SetAction(EQuestionAction.Marked, ref iQuestion, true);
            }
        }

        /// <summary>
        ///     Resets supplied question ids,set all to start from scratch.
        /// </summary>
        /// <param name="ids"></param>
        public void ResetQuestions(List<int> ids)
        {
            // A null list or guide does nothing; an empty list still clears current on every
            // child.
            if (ids == null || Guide == null)
                return;
            /* Reset to start start from scratch, we have to mark all as not looked.
             * reset all to non current, Some questions might be current from last session.*/
            foreach (XElement element in Guide.Elements())
            {
                // Every child of the guide, not only questions, must carry a current attribute
                // here, since Attribute returns null for a missing one.
                element.Attribute("current").SetValue("0");
            }
            foreach (int q in ids)
            {
                // Ids with no matching question are skipped by ResetQuestion; a repeated id just
                // writes the same values again.
                ResetQuestion(q, false);
            }
        }

        /// <summary>
        ///     Score question, Evaluate.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="points">True for 1 point and false for null point...</param>
        public void ScoreQuestion(int id, Object points)
        {
            // possibleScored is the number of supplied scores, or 0 when points is null.
            int possibleScored = 0;
            int corrects;

            if (points != null)
            {
                Object[] scores = (Object[])points;
                possibleScored = scores.Length;
                if (ClientSettings.Instance.IsValidationTool)
                {
                    // In the validation tool every score must be a boxed bool or this Cast throws;
                    // the count is replaced by the one taken after grading.
                    corrects = scores.Cast<bool>().Count(p => p);
                }
            }


            XElement xQuestion = Guide.Elements("question").FirstOrDefault(q => q.Attribute("id").GetValue<int>() == id);
            if (xQuestion == null)
                return;

            // Order matters: answered is set, current is cleared from every child, then GradeIt
            // writes isCorrect, obtained and correct.
            SetAction(EQuestionAction.Solved, ref xQuestion, true);
            SetAction(EQuestionAction.MakeCurrent, ref xQuestion, false);
            SetAction(EQuestionAction.Evaluated, ref xQuestion, false, points);
            // Earned points are read back from the graded points, so locked correct points count
            // even when their score entry says otherwise.
            corrects = xQuestion.Elements().Count(cor => cor.Attribute("isCorrect").GetValue<int>() == 1);

            EnsureAttribute(ref xQuestion, "possiblePnts", Convert.ToString(possibleScored));
            EnsureAttribute(ref xQuestion, "earnedPnts", Convert.ToString(corrects));
            // Every point of the question must have a result and be correct.
            bool isQuestionCorrect = possibleScored == corrects && corrects == xQuestion.Elements().Count();
            xQuestion.SetAttributeValue("correct", Convert.ToInt32(isQuestionCorrect));
        }

        /// <summary>
        ///     Selects the appropriate QuesionId  by navigationMode.
        /// </summary>
        /// <param name="naviMode"> NavigationMode to select next Question id</param>
        /// <returns>
        ///     return next question id.
        /// </returns>
        private int SelectItemId(ENavigationMode naviMode)
        {
            // Each mode filters the questions by flags, then returns the id of the candidate with
            // the lowest displayOrder; ties keep document order because OrderBy is stable.
            List<XElement> items = null;
            try
            {
                List<XElement> questions = Guide.Elements(XName.Get("question")).ToList();
                switch (naviMode)
                {
                    // Six fallbacks, first non-empty wins: looked+unmarked+current,
                    // unlooked+unmarked+current, unlooked+unmarked, looked+unmarked,
                    // marked+current, any marked. For example, with no current question and
                    // unlooked A (displayOrder 2) and B (displayOrder 1), the third filter gives
                    // B.
                    case ENavigationMode.NaviMode:
                        var marked =
                            questions.Where(
                                nq =>
                                    nq.Attribute("looked").GetValue<int>() == 1 &&
                                    nq.Attribute("marked").GetValue<int>() == 0 &&
                                    nq.Attribute("current").GetValue<int>() == 1);
                        if (!marked.Any())
                            marked =
                                questions.Where(
                                    nq =>
                                        nq.Attribute("looked").GetValue<int>() == 0 &&
                                        nq.Attribute("marked").GetValue<int>() == 0 &&
                                        nq.Attribute("current").GetValue<int>() == 1);
                        if (!marked.Any())
                            marked =
                                questions.Where(
                                    nq =>
                                        nq.Attribute("looked").GetValue<int>() == 0 &&
                                        nq.Attribute("marked").GetValue<int>() == 0);
                        if (!marked.Any())
                            marked = questions.Where(
                                nq =>
                                    nq.Attribute("looked").GetValue<int>() == 1 &&
                                    nq.Attribute("marked").GetValue<int>() == 0);
                        if (!marked.Any())
                            marked = questions.Where(
                                nq =>
                                    nq.Attribute("marked").GetValue<int>() == 1 &&
                                    nq.Attribute("current").GetValue<int>() == 1);
                        if (!marked.Any())
                            marked = questions.Where(nq => nq.Attribute("marked").GetValue<int>() == 1);
                        items = marked.ToList();
                        break;
                    // Prefers the marked question that is current, else any marked question.
                    case ENavigationMode.NaviToSeeLater:
                        var notToSee =
                            questions.Where(
                                nq =>
                                    nq.Attribute("marked").GetValue<int>() == 1 &&
                                    nq.Attribute("current").GetValue<int>() == 1);
                        if (!notToSee.Any())
                            notToSee = questions.Where(nq => nq.Attribute("marked").GetValue<int>() == 1);
                        items = notToSee.ToList();
                        break;
                    // Marked questions not yet looked at and not current; this list can be empty
                    // even when marked questions exist.
                    case ENavigationMode.ToSeeLater:
                        items =
                            questions.Where(
                                nq =>
                                    nq.Attribute("marked").GetValue<int>() == 1 &&
                                    nq.Attribute("current").GetValue<int>() == 0 &&
                                    nq.Attribute("looked").GetValue<int>() == 0).ToList();
                        break;
                }

                // Unlisted modes leave items null and return 0; any exception also returns 0.
                if (items == null || items.Count == 0)
                    return 0;
                return
                    items.OrderBy(element => element.Attribute("displayOrder").GetValue<int>())
                        .First()
                        .Attribute("id")
                        .GetValue<int>();
            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        ///     Sets the question to the required action.
        /// </summary>
        /// <param name="questionAction">Question action to set.</param>
        /// <param name="xQuestion">XElement to set the actions..</param>
        /// <param name="value">Value to be set.</param>
        /// <param name="optionalValue">Optional Object</param>
        public void SetAction(EQuestionAction questionAction, ref XElement xQuestion, bool value,
            Object optionalValue = null)
        {
            // A null element makes every action a no-op, including MakeCurrent, so current is not
            // cleared elsewhere in that case.
            if (xQuestion == null)
                return;

            switch (questionAction)
            {
                case EQuestionAction.StartUs:
                    // Booleans are stored as 0 or 1 through Convert.ToInt32.
                    xQuestion.SetAttributeValue("looked", Convert.ToInt32(value));
                    break;
                case EQuestionAction.Solved:
                    xQuestion.SetAttributeValue("answered", Convert.ToInt32(value));
                    break;
                case EQuestionAction.Skipped:
                    xQuestion.SetAttributeValue("skipped", Convert.ToInt32(value));
                    // Skipping always clears answered, whether value is true or false.
                    xQuestion.SetAttributeValue("answered", 0);
                    break;
                case EQuestionAction.Marked:
                    xQuestion.SetAttributeValue("marked", Convert.ToInt32(value));
                    break;
                case EQuestionAction.MakeCurrent:
                    // Remove current from previous question.
                    foreach (XElement cur in Guide.Elements().Where(cor => cor.Attribute("current").GetValue<int>() == 1))
                    {
                        cur.SetAttributeValue("current", 0);
                    }
                    xQuestion.SetAttributeValue("current", Convert.ToInt32(value));
                    break;
                case EQuestionAction.Evaluated:
                    // value is ignored; the score array comes through optionalValue.
                    GradeIt(ref xQuestion, optionalValue);
                    break;
                case EQuestionAction.Revived:
                    // Look all points and reset utlock correct
                    foreach (XElement point in xQuestion.Elements())
                    {
                        if (!CheckLocked(point))
                        {
                            point.SetAttributeValue("isCorrect", 0);
                        }
                    }
                    xQuestion.SetAttributeValue("obtained", 0);
                    xQuestion.SetAttributeValue("correct", 0);
                    break;
            }
        }

        /// <summary>
        /// Applies the action to the current question; with no current question nothing happens.
        /// </summary>
        public void SetAction(EQuestionAction questionAction, bool value, Object optionalValue = null)
        {
            XElement cur =
                Guide.Elements("question").FirstOrDefault(q => q.Attribute("current").GetValue<int>() == 1);
            if (cur != null)
                SetAction(questionAction, ref cur, value, optionalValue);
        }

        /// <summary>
        /// Same steps as CheckCurrentById, but it runs even when another question is already
        /// current.
        /// </summary>
        public void SetCurrentQuestionById(int id)
        {
            XElement cur = Guide.Elements("question").FirstOrDefault(q => q.Attribute("id").GetValue<int>() == id);
            if (cur != null)
            {
                SetAction(EQuestionAction.Revived, ref cur, true);
                SetAction(EQuestionAction.MakeCurrent, ref cur, true);
            }
        }

        public void SetNavigation(ENavigationAction navAction, bool value, ENavigationMode naviMode,
            Object optionalValue = null)
        {
            // Actions apply to the current question; a null item turns each action into a no-op.
            XElement currentItem = Guide.Elements("question").FirstOrDefault(q => q.Attribute("current").GetValue<int>() == 1);

            // In case the current is set as missing which can be true when question is marked and selects Validate Tool from File Menu
            if (currentItem == null && naviMode == ENavigationMode.NaviToSeeLater)
            {
                int currentId = GetCurrentQuestionId(naviMode);
                currentItem = Guide.Elements("question").FirstOrDefault(q => q.Attribute("id").GetValue<int>() == currentId);
            }

            // Actions other than Forward, Backward and Skip do nothing.
            switch (navAction)
            {
                case ENavigationAction.Forward:
                    OnForward(ref currentItem, optionalValue);
                    break;
                case ENavigationAction.Backward:
                    OnBackward(ref currentItem, value);
                    break;
                case ENavigationAction.Skip:
                    SkipQuestion(ref currentItem);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch as the overload above but with no fallback, so with no current question
        /// nothing happens.
        /// </summary>
        public void SetNavigation(ENavigationAction navAction, bool value, Object optionalValue = null)
        {
            XElement cur =
                Guide.Elements("question").FirstOrDefault(q => q.Attribute("current").GetValue<int>() == 1);
            switch (navAction)
            {
                case ENavigationAction.Forward:
                    OnForward(ref cur, optionalValue);
                    break;
                case ENavigationAction.Backward:
                    OnBackward(ref cur, value);
                    break;
                case ENavigationAction.Skip:
                    SkipQuestion(ref cur);
                    break;
            }
        }

        /// <summary>
        /// Marks the question skipped and unanswered, then clears current on every child, leaving
        /// no question current.
        /// </summary>
        private void SkipQuestion(ref XElement xQuestion)
        {
            SetAction(EQuestionAction.Skipped, ref xQuestion, true);
            SetAction(EQuestionAction.MakeCurrent, ref xQuestion, false);
        }

        #endregion ScoringManager logics
    }
}
