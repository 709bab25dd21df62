/*
 * Drives the instruction view. It holds a list of instructions, builds an update checker matching
 * their type, and polls that checker every half second through a repeating invoke. The checker
 * calls ShowInstruction with an instruction and its index, which forwards to the view and raises
 * InstructionShown. Polling stops when the checker reports that the last instruction was shown,
 * and OnDestroy cancels every pending invoke. InitializeTutorial or Initialize must run after
 * Awake, since both rely on the view and the default list set up there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Instructions;
using UnityEngine;

namespace Sydenor.UI.Training.Instructions
{
    public class InstructionsViewController : ViewController 
    {
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(0.5);
        
        private List<Backend.Training.Instructions.Instruction> instructions;
        private InstructionsViewBase view;
        private InstructionsUpdateChecker instructionsUpdateChecker;
        
        public Action<int> InstructionShown { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // The view on the same GameObject adds this component in its own Awake, so it is found
            // here.
            view = GetComponent<InstructionsViewBase>();
            
            // Nine default tutorial texts used by InitializeTutorial; Initialize replaces them
            // with the given list.
            instructions = new List<Backend.Training.Instructions.Instruction>
            {
                new IntervalInstruction(I18n.Training.Get("tutorialMessage1")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage2")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage3")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage4")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage5")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage6")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage7")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage8")),
                new IntervalInstruction(I18n.Training.Get("tutorialMessage9")),
            };
        }

        public void InitializeTutorial(ITraining training)
        {
            instructionsUpdateChecker = CreateInstructionsUpdateChecker<IntervalInstruction>(training);
            // Once the final instruction has been shown, the repeating poll is cancelled.
            instructionsUpdateChecker.LastInstructionDisplayed = () => CancelInvoke(nameof(UpdateInstructions));
            
            InvokeRepeating(nameof(UpdateInstructions), 0, (float) UpdateInterval.TotalSeconds);
        }
        
        public void Initialize<T>(ITraining training, List<T> instructions) where T : Backend.Training.Instructions.Instruction
        {
            // A null or empty list returns without polling and keeps the earlier list.
            if (instructions.IsNullOrEmpty())
            {
                return;
            }
            
            // Stored as the base type so that CreateInstructionsUpdateChecker can cast each
            // element back to T.
            this.instructions = instructions.Cast<Backend.Training.Instructions.Instruction>().ToList();
            instructionsUpdateChecker = CreateInstructionsUpdateChecker<T>(training);
            instructionsUpdateChecker.LastInstructionDisplayed = () => CancelInvoke(nameof(UpdateInstructions));
            
            InvokeRepeating(nameof(UpdateInstructions), 0, (float) UpdateInterval.TotalSeconds);
        }

        private void UpdateInstructions()
        {
            instructionsUpdateChecker.Update();
        }

        /// <summary>
        /// Picks a checker by the exact type T, so any other type, including a subclass of these
        /// three, reaches the final exception. DistanceInstruction also requires a RouteTraining.
        /// </summary>
        private InstructionsUpdateChecker CreateInstructionsUpdateChecker<T>(ITraining training) where T : Backend.Training.Instructions.Instruction
        {
            if (typeof(T) == typeof(IntervalInstruction))
            {
                return new IntervalChecker(instructions.Select(x => (IntervalInstruction) x).ToList(), training, ShowInstruction);
            }
            
            if (typeof(T) == typeof(TimeInstruction))
            {
                return new TimeChecker(instructions.Select(x => (TimeInstruction) x).ToList(), training, ShowInstruction);
            }
            
            if (typeof(T) == typeof(DistanceInstruction))
            {
                if (training is RouteTraining routeTraining)
                {
                    return new DistanceChecker(instructions.Select(x => (DistanceInstruction) x).ToList(), routeTraining, ShowInstruction);
                }
                
                throw new ArgumentException($"Need to provide {typeof(RouteTraining)} as {nameof(training)} for {typeof(T)}");
            }

            throw new ArgumentException($"Unexpected type {typeof(T)}");
        }

        private void ShowInstruction(Backend.Training.Instructions.Instruction instruction, int instructionIndex)
        {
            view.ShowInstruction(instruction);
            // The index comes from the checker.
            InstructionShown?.Invoke(instructionIndex);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the half-second poll so it does not outlive this component.
            CancelInvoke();
        }
    }
}
