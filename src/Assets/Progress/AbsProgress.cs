/*
 * Base for progress steps: Start does nothing by default, and End invokes the callback set by
 * SetEndCallback, if there is one.
 */
using System;

namespace Assets.Progress
{
    public class AbsProgress
    {
        protected Action m_onEnd;

        public virtual void Start(){}

        public virtual void End()
        {
            if (m_onEnd != null)
                m_onEnd();
        }

        public virtual void SetEndCallback(Action _end)
        {
            m_onEnd = _end;
        }
    }

}
