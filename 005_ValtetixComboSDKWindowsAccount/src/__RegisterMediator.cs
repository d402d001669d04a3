/*
 * Pairs a UI script with its mediator at runtime. A class marked with RegisterAttribute names a
 * mediator type. A __RegisterMediator component on the same GameObject finds that script in Awake,
 * builds the mediator with the script as its constructor argument and calls OnRegister. On
 * destruction it calls OnRemove and drops both references.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Valtetix.ComboSDK.Windows.Account
{
    /// <summary>
    /// 注册UI与Mediator的属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public Type MediatorType;

        public RegisterAttribute(Type MediatorType)
        {
            this.MediatorType = MediatorType;
        }

        /// <summary>
        /// The mediator type needs a constructor that accepts the target, as Mediator's does. A
        /// type that does not implement IMediator yields null through the as cast, and a null
        /// target returns null at once.
        /// </summary>
        public static IMediator Create(object target)
        {
            IMediator mediator = null;
            if (target == null) return null;
            var attris = target.GetType().GetCustomAttributes(true);

            if (attris != null)
            {
                foreach (var a in attris)
                {
                    var attr = a as RegisterAttribute;
                    if (attr != null)
                        mediator = Activator.CreateInstance(attr.MediatorType, target) as IMediator;
                }
            }

            return mediator;
        }
    }

    /// <summary>
    /// 自动注册UI与Mediator脚本
    /// </summary>
    public class __RegisterMediator : MonoBehaviour
    {
        /// <summary>
        /// 实际作用对象
        /// </summary>
        private MonoBehaviour target;

        private IMediator mediator;

        private void Awake()
        {
            RegistTarget();
        }

        private void OnDestroy()
        {
            if (mediator != null)
            {
                mediator.OnRemove();
                target = null;
                mediator = null;
            }
        }

        /// <summary>
        /// 注册Mediator脚本实例
        /// </summary>
        private void RegistTarget()
        {
            // The lookup runs only once. The GameObject must carry a component whose class has
            // RegisterAttribute, because OnRegister is then called on the mediator created from
            // it.
            if (target == null)
            {
                target = FindScriptWithRegisterAttr();
                mediator = RegisterAttribute.Create(target);
            }

            mediator.OnRegister();
        }

        /// <summary>
        /// 查找当前物体上被加了RegisterAttribute属性的脚本
        /// </summary>
        private MonoBehaviour FindScriptWithRegisterAttr()
        {
            MonoBehaviour ret = null;
            List<MonoBehaviour> comList = new List<MonoBehaviour>();
            GetComponents(comList);

            // break leaves only the attribute loop, so scanning continues and the last marked
            // component on the GameObject is the one returned.
            foreach (var mono in comList)
            {
                var attris = mono.GetType().GetCustomAttributes(true);
                foreach (var a in attris)
                {
                    if (a is RegisterAttribute)
                    {
                        ret = mono;
                        break;
                    }
                }
            }

            return ret;
        }
    }
}
