// The scene data that Unity's scene files would hold: the animation clips and animator
// controllers whose events and states the scripts rely on (their curves are art, not here).
using UnityEngine;

namespace Start
{
    public static partial class Scenes
    {
        const float Fade = 0.25f;

        // A view's Animation: "ViewPresent" calls OnPresent at its start and OnPresented at its end,
        // "ViewClose" calls OnClosed at its end.
        static void ViewAnimation(GameObject go, string[] moreClips)
        {
            Animation animation = go.AddComponent<Animation>();
            animation.playAutomatically = false;
            animation.AddClip(new AnimationClip("ViewPresent", Fade).AddEvent(0f, "OnPresent").AddEvent(Fade, "OnPresented"), "ViewPresent");
            animation.AddClip(new AnimationClip("ViewClose", Fade).AddEvent(Fade, "OnClosed"), "ViewClose");
            foreach (string clip in moreClips)
            {
                animation.AddClip(new AnimationClip(clip, Fade), clip);
            }
        }

        static Animator Animate(GameObject go, AnimatorController controller)
        {
            Animator animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = controller;
            return animator;
        }

        static AnimatorState State(AnimatorController c, string name, float length, bool loop = false, string atStart = null, string atEnd = null)
        {
            AnimationClip clip = new AnimationClip(name, length, loop);
            if (atStart != null)
            {
                clip.AddEvent(0f, atStart);
            }
            if (atEnd != null)
            {
                clip.AddEvent(length, atEnd);
            }
            return c.AddState(name, clip);
        }

        // A panel or popup shown while the bool "show" is on; the events run when it is shown.
        static Animator Showing(GameObject go, string onShow = null, string onShown = null)
        {
            AnimatorController c = new AnimatorController("show");
            AnimatorState hidden = c.AddState("hidden");
            AnimatorState shown = State(c, "shown", Fade, false, onShow, onShown);
            hidden.AddTransition(shown).WhenBool("show", true);
            shown.AddTransition(hidden).WhenBool("show", false);
            return Animate(go, c);
        }

        // The info bar's reward message: the trigger "open" shows it, "close" hides it (its clips set
        // "show" through SetAnimatorBool).
        static Animator RewardAnimator(GameObject go)
        {
            go.AddComponent<SetAnimatorBool>();
            AnimatorController c = new AnimatorController("reward");
            AnimatorState closed = c.AddState("closed");
            AnimatorState open = State(c, "open", Fade);
            open.Clip().AddEvent(0f, "SetTrue", "show");
            AnimatorState close = State(c, "close", Fade);
            close.Clip().AddEvent(0f, "SetFalse", "show");
            c.AddAnyStateTransition(open).OnTrigger("open");
            c.AddAnyStateTransition(close).OnTrigger("close");
            close.AddTransition(closed).WhenBool("show", false);
            return Animate(go, c);
        }

        // A tutorial slide: TutorialCanvas' show and close events around the bool "show".
        static Animator TutorialCanvasAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("tutorial");
            AnimatorState hidden = c.AddState("hidden");
            AnimatorState show = State(c, "tutorial_FadeIn", Fade, false, "tutorial_animator_raise_onShow", "tutorial_animator_raise_onShowed");
            AnimatorState close = State(c, "tutorial_FadeOut", Fade, false, "tutorial_animator_raise_onClose", "tutorial_animator_raise_onClosed");
            hidden.AddTransition(show).WhenBool("show", true);
            show.AddTransition(close).WhenBool("show", false);
            close.AddTransition(hidden).AtEnd();
            return Animate(go, c);
        }

        // A battery: one state per charge ("0".."5", "N_blink"), set by the trigger of that name.
        static Animator BatteryAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("battery");
            AnimatorState full = null;
            for (int i = 5; i >= 0; i--)
            {
                AnimatorState s = c.AddState(i.ToString());
                full = full ?? s;
                c.AddAnyStateTransition(s).OnTrigger(s.name);
                AnimatorState blink = State(c, i + "_blink", 0.5f, true);
                c.AddAnyStateTransition(blink).OnTrigger(blink.name);
            }
            AnimatorState charge = State(c, "CHARGE", 0.5f);
            c.AddAnyStateTransition(charge).OnTrigger("CHARGE");
            charge.AddTransition(full).AtEnd();
            return Animate(go, c);
        }

        // A button that pulses while the bool "loop" is on.
        static Animator LoopAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("loop");
            AnimatorState idle = c.AddState("idle");
            AnimatorState pulse = State(c, "PlayButtonTutorialScale", 1f, true);
            idle.AddTransition(pulse).WhenBool("loop", true);
            pulse.AddTransition(idle).WhenBool("loop", false);
            return Animate(go, c);
        }

        // A character: hidden ("mask"), the peek-outs whose event freezes everyone (peekout), the run,
        // the flight and the catch.
        static Animator CharacterAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("character");
            State(c, "mask", 1f, true);
            foreach (string peek in new[] { "peekout_left", "peekout_right", "peekout_up" })
            {
                State(c, peek, 2f, true).Clip().AddEvent(0.5f, "peekout");
            }
            State(c, "run", 1f, true);
            State(c, "flyAB", 1f, true);
            State(c, "catch", 1f);
            return Animate(go, c);
        }

        // The screw: its catch clip ends with ScrewEventHelper.ScrewAnimationFinished.
        static Animator ScrewAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("screw");
            State(c, "mask", 1f, true);
            State(c, "catch", 1f, false, null, "ScrewAnimationFinished");
            return Animate(go, c);
        }

        // The glasses: "play" turns the night vision on halfway (Glasses.NightVision).
        static Animator GlassesAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("glasses");
            c.AddState("idle");
            State(c, "play", 1f).Clip().AddEvent(0.5f, "NightVision");
            State(c, "unplay", 0.5f);
            return Animate(go, c);
        }

        // The intro (TutorialStage1): "entry" waits for the sign-in (GooglePlayLoad), then Nolik is
        // sought until the trigger "catch", then Simka until "finish"; SimkaCatched sets "finish" again,
        // which ends the intro (Finished). "stop" is where a later start puts it.
        static Animator IntroAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("intro");
            c.AddState("idle");
            AnimatorState entry = State(c, "entry", 1f, false, "GooglePlayLoad");
            AnimatorState findNolik = State(c, "find_nolik", 1f, true);
            AnimatorState nolik = State(c, "nolik_catched", 0.5f, false, null, "NolikCatched");
            AnimatorState findSimka = State(c, "find_simka", 1f, true);
            AnimatorState simka = State(c, "simka_catched", 0.5f, false, null, "SimkaCatched");
            AnimatorState finished = State(c, "finished", 0.5f, false, null, "Finished");
            AnimatorState stop = c.AddState("stop");
            entry.AddTransition(findNolik).AtEnd();
            findNolik.AddTransition(nolik).OnTrigger("catch");
            nolik.AddTransition(findSimka).AtEnd();
            findSimka.AddTransition(simka).OnTrigger("finish");
            simka.AddTransition(finished).OnTrigger("finish");
            finished.AddTransition(stop).AtEnd();
            return Animate(go, c);
        }

        // TutorialStage2's slides: each fades in and goes back to "entry"; "exit" leaves a slide.
        static Animator SlidesAnimator(GameObject go)
        {
            AnimatorController c = new AnimatorController("slides");
            AnimatorState entry = c.AddState("entry");
            c.AddAnyStateTransition(entry).OnTrigger("exit");
            foreach (string slide in new[] { "Slide2_FadeIn", "Slide5_FadeIn", "Slide6_FadeIn" })
            {
                State(c, slide, 1f).AddTransition(entry).AtEnd();
            }
            return Animate(go, c);
        }

        static AnimationClip Clip(this AnimatorState state)
        {
            return (AnimationClip)state.motion;
        }
    }
}
